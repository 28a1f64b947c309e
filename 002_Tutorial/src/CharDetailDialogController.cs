/*
 * Shows a dialog with another character's details fetched from the server: stats computed locally,
 * ladder records, equipped items in slots, a rotatable 3D model drawn through a render-texture
 * camera, and whisper, friend and guild-invite buttons. The static ShowCharDetail methods find or
 * create the dialog through UIStackManager and call show. show runs showImpl, which stacks the
 * dialog, saves and sets the pause flag, registers with CommClient and adjusts the UI camera. It
 * then starts processGetCharDetail, which runs the RPC and feeds the reply to refreshContent,
 * spawnPc and the guild emblem. hide reverses what showImpl changed, and the CommClient list
 * callbacks re-run refreshCommunityStatus to keep the buttons current.
 */
using System;
using System.Collections.Generic;
using obritia.Common;
using obritia.Comm;
using PridaRix;
using UnityEngine;

public class CharDetailDialogController : UIStackContent, CommClient.IUIObject
{
    public SpriteTransitionHandler _animRoot;
    public SpriteText _guildNameValue;
    public SpriteText _classNameValue;
    public SpriteText _nameValue;
    public SpriteText _levelValue;
    public AtlasMappedSprite _guildEmblem;
    public AtlasMappedSprite _guildEmblemBG;

    /// <summary>
    /// One equipment slot pairing a grade background with an icon holder. A null Info marks the
    /// slot as empty, and placeSelectOn uses that to decide whether the slot can be selected.
    /// </summary>
    [System.Serializable]
    public class ItemSlot
    {
        public AutoSimpleSprite GradeBackground;
        public GameObject IconPlaceholder;
        private ItemInfo _info;
        public ItemInfo Info
        {
            get
            {
                return _info;
            }
        }
        /// <summary>
        /// Empties the slot: it drops the item, removes any icon under the placeholder and resets
        /// the background to tile 0.
        /// </summary>
        public void Close()
        {
            _info = null;
            InventoryController.ClearPrevIcon(IconPlaceholder.transform);
            GradeBackground.TileIndex = 0;
        }
        /// <summary>
        /// Fills the slot: it keeps the item, builds an inventory-style icon under the placeholder
        /// and picks the background tile from the item's grade enum value.
        /// </summary>
        public void Open(ItemInfo itemInfo, TorchItemDef.ItemData itemData)
        {
            _info = itemInfo;
            InventoryController.CreateAndPlaceInvenIcon(IconPlaceholder.transform, itemData, TorchItemDef.ItemIconType.IconType_Inven);
            GradeBackground.TileIndex = (int)itemData.grade;
        }
    }

    /// <summary>
    /// Slots are filled by refreshContent according to item category; the category-to-slot mapping
    /// lives in its switch.
    /// </summary>
    public ItemSlot _weaponSlot;
    public ItemSlot _helmetSlot;
    public ItemSlot _armorSlot;
    public ItemSlot _ringSlot;
    public ItemSlot _necklaceSlot;
    public ItemSlot _glovesSlot;
    public ItemSlot _shoesSlot;
    public ItemSlot _amuletSlot;
    public ItemSlot _wingSlot;
    public ItemSlot _sealSlot;
    public SpriteText _itemLevelValue;
    public TileButtonHandler _charBackground;
    public GameObject _selectFrame;

    public SpriteText _HPValue;
    public SpriteText _MPValue;
    public SpriteText _attackValue;
    public SpriteText _armorValue;
    public SpriteText _armorPct;
    public SpriteText _fireResistValue;
    public SpriteText _iceResistValue;
    public SpriteText _poisonResistValue;
    public SpriteText _lightningResistValue;
    public SpriteText _vsClassValue;
    public SpriteText _vsKDValue;
    public SpriteText _vsHighestClassValue;
    public SpriteText _vsAccumKDValue;
    public SpriteText _vsAccumWLValue;
    public SpriteText _avatarDPSValue;
    public SpriteText _avatarDEFValue;
    public SpriteText _avatarHPValue;
    public TileButtonHandler _avatarHideButton;
    public TileButtonHandler _avatarShowButton;
    public TileButtonHandler _closeButton;
    public TileButtonHandler _whisperButton;
    public TileButtonHandler _friendButton;
    public TileButtonHandler _guildButton;

    public RenderTextureCameraController _renderTextureCamera;
    public Transform _charLight;
    /// <summary>
    /// True while a server request coroutine runs. It makes onFriendButton ignore presses and makes
    /// showImpl skip its camera and light setup.
    /// </summary>
    private bool _inTransaction;
    /// <summary>
    /// Serial of the shown character. It is 0 when the dialog was opened by name until
    /// refreshContent copies it from the reply, and refreshCommunityStatus matches friends against
    /// it.
    /// </summary>
    private uint _csn;
    /// <summary>
    /// Value of JDConfig.IsStopPlaying saved by showImpl and restored by hide.
    /// </summary>
    private bool _lastIsStopPlaying;
    private CharStatBuilder _statBuilder = new CharStatBuilder();
    /// <summary>
    /// Spawned model instance; null before spawnPc succeeds and after destroyPc.
    /// </summary>
    private Transform _pc;
    private CharBriefInfo _charInfo;
    /// <summary>
    /// Records whether the UI camera already drew the PC layer before showImpl, so hide removes
    /// only a bit that showImpl added.
    /// </summary>
    private bool _isCharPCMaskAlreadyContained;

    /// <summary>
    /// Changes to the friend or guild lists re-evaluate which community buttons are enabled.
    /// </summary>
    void CommClient.IUIObject.UpdateFriendsList()
    {
        refreshCommunityStatus();
    }

    void CommClient.IUIObject.UpdateGuildMemberList()
    {
        refreshCommunityStatus();
    }

    /// <summary>
    /// The remaining CommClient callbacks are not used by this dialog.
    /// </summary>
    void CommClient.IUIObject.DisplayMessage(CommClient.ChatItem chatItem) { }
    void CommClient.IUIObject.SelectWhisperTarget(uint csn, string charName, Lang langId) { }
    void CommClient.IUIObject.InviteUser(CommClient.InviteState state, FriendInfo info, uint roomNo, obritia.Game.MatchType matchType, uint energyTicket, uint crackIndex, uint crackLevel) { }

    void Awake()
    {
        // Dragging on the background rotates the model; the matching removal is in OnDestroy.
        _charBackground.AddInputDelegate(onDragCharRotate);
        // Passing null hides the selection frame until a filled slot is pressed.
        placeSelectOn(null);
    }

    void OnDestroy()
    {
        _charBackground.RemoveInputDelegate(onDragCharRotate);
    }

    /// <summary>
    /// Each drag event turns the model 5 degrees about its up axis in world space. A positive
    /// horizontal delta gives -5; anything else, including a purely vertical drag, gives +5.
    /// </summary>
    private void onDragCharRotate(ref POINTER_INFO ptr)
    {
        if(ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
        {
            // Drag events with no movement are ignored.
            if(Mathf.Approximately(ptr.inputDelta.sqrMagnitude,0))
            {
                return;
            }
            _pc.Rotate(_pc.up, (ptr.inputDelta.x > Mathf.Epsilon) ? -5 : 5, Space.World);
        }
    }

    /// <summary>
    /// An empty slot or null clears the selection. Otherwise the frame moves over the slot's icon
    /// and the item detail dialog opens 220 units to the right.
    /// </summary>
    private void placeSelectOn(ItemSlot slot)
    {
        if((slot == null) || (slot.Info == null))
        {
            _selectFrame.SetActive(false);
            return;
        }
        _selectFrame.SetActive(true);

        UIUtility.MoveToTransform2D(_selectFrame.transform, slot.IconPlaceholder.transform);

        ItemDetailDialogController.ShowDetailForCharDetailWithOffset(slot.Info, new Vector3(220,0,0), null);
    }

    /// <summary>
    /// Each slot button selects its own slot.
    /// </summary>
    private void onWeaponButton() { placeSelectOn(_weaponSlot); }
    private void onHelmetButton() { placeSelectOn(_helmetSlot); }
    private void onArmorButton() { placeSelectOn(_armorSlot); }
    
    private void onRingButton() { placeSelectOn(_ringSlot); }
    private void onAmuletButton() { placeSelectOn(_amuletSlot); }

    private void onShoesButton() { placeSelectOn(_shoesSlot); }
    private void onGlovesButton() { placeSelectOn(_glovesSlot); }

    private void onNecklaceButton() { placeSelectOn(_necklaceSlot); }
    private void onWingButton() { placeSelectOn(_wingSlot); }
    private void onSealButton() { placeSelectOn(_sealSlot); }

    private void onCloseButton()
    {
        // Icon assets are loaded by processGetCharDetail only outside the editor, so they are also
        // unloaded only there.
        if (!UnityEngine.Application.isEditor)
        {
            AssetBundleManager.Instance.UnloadAllIconAssets();
        }
        hide();
    }

    /// <summary>
    /// The hide button is visible while the avatar is shown and the show button while it is hidden.
    /// The model is told as well when it exists and has the controller.
    /// </summary>
    private void showAvatarDetailImpl(bool show)
    {
        _avatarHideButton.gameObject.SetActive(show);
        _avatarShowButton.gameObject.SetActive(!show);

        if (_pc != null)
        {
            TorchPCSimulatedController controller = _pc.GetComponent<TorchPCSimulatedController>();
            if (controller == null) return;
            controller.SetAvatarVisible(show, false);
        }
    }

    private void onButtonHide()
    {
        showAvatarDetailImpl(false);
    }

    private void onButtonShow()
    {
        showAvatarDetailImpl(true);       
    }

    private void onWhisperButton()
    {
        // No-op until the detail reply has filled _charInfo.
        if(_charInfo == null) return;
        ChattingController.ShowChatting(obritia.Comm.ChatType.WhisperInfo);
        CommClient.Instance.SelectWhisperTarget(_charInfo.csn, _charInfo.name, _charInfo.langId);
    }

    private void onFriendButton()
    {
        // At most one friend request runs at a time, and nothing happens before details arrive.
        if(_charInfo == null || _inTransaction) return;
        StartCoroutine(processCreateFriend(_charInfo.name));
    }

    /// <summary>
    /// The busy flag and spinner are cleared before the result is checked, so every outcome
    /// releases them. Only SOCKET_ERROR and TIMEOUT end the coroutine at the switch; otherwise the
    /// answer is deserialized and its own error code decides the dialog.
    /// </summary>
    private System.Collections.IEnumerator processCreateFriend(string name)
    {
        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner(true);

        RPCContext rpc = new RPCContext();
        yield return StartCoroutine(CommClient.Instance.RPC_CreateFriendReq(rpc, name));

        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

        switch(rpc._errorCode)
        {
            case RPCContext.RPCError.SOCKET_ERROR:
                ErrorDialog.ShowConnectionFailed(null);
                yield break;

            case RPCContext.RPCError.TIMEOUT:
                ErrorDialog.ShowRequestFailed();
                yield break;
        }

        CreateFriendAns ans = CommClient.Instance.Deserialize<CreateFriendAns>(rpc._ans);
        if (ans.errorCode == obritia.Common.ErrorCode.OK)
        {
            // The requested name is passed as the format argument of the notice string.
            DialogBackground.ShowOKDialog("notice", "send_friend_request_ok", new object[] { name });
        }
        else
        {
            ErrorDialog.ShowCommonError(ans.errorCode, null);
        }
    }

    private void onGuildButton()
    {
        // Invites are only sent when the locally selected character is the guild master.
        if(_charInfo == null) return;

        FriendInfo master = CommClient.Instance.GetGuildMasterInfo();
        if((master == null || master.csn != JDGameData.GetSelCharNo())) return;
        StartCoroutine(processInviteGuildMember(_charInfo.name));
    }

    /// <summary>
    /// Follows the same flag, spinner and error handling as processCreateFriend.
    /// </summary>
    private System.Collections.IEnumerator processInviteGuildMember(string name)
    {
        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner(true);

        RPCContext rpc = new RPCContext();
        yield return StartCoroutine(CommClient.Instance.RPC_InviteGuildMemberReq(rpc, name));

        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.SOCKET_ERROR:
                ErrorDialog.ShowConnectionFailed(null);
                yield break;

            case RPCContext.RPCError.TIMEOUT:
                ErrorDialog.ShowRequestFailed();
                yield break;
        }

        InviteGuildMemberAns ans = CommClient.Instance.Deserialize<InviteGuildMemberAns>(rpc._ans);
        if (ans.errorCode == obritia.Common.ErrorCode.OK)
        {
            DialogBackground.ShowOKDialog("notice", "invite_guild_request_ok", new object[] { });
        }
        else
        {
            ErrorDialog.ShowCommonError(ans.errorCode, null);
        }
    }

    /// <summary>
    /// Builds the string key from the grade number, so grade 3 looks up "death_gradename_3".
    /// </summary>
    private static string getLadderGradeString(uint grade)
    {
        return TorchStringTable.Instance.GetString("death_gradename_" + grade.ToString(), true);
    }

    /// <summary>
    /// Formats kills/deaths with a one-decimal ratio, treating zero deaths as 1. For example 7 and
    /// 2 give "7/2(3.5)", and 5 and 0 give "5/0(5.0)".
    /// </summary>
    private static string getKillDeathString(uint kill, uint death)
    {
        return string.Format("{0}/{1}({2:0.0})", kill, death, (float)kill / Mathf.Max((int)death, 1));
    }

    /// <summary>
    /// A zero bonus shows "-", and any other value shows a plus sign with the value rounded to a
    /// whole number, so 12.6 shows "+13".
    /// </summary>
    private static void setAvatarValue(SpriteText st, float val)
    {
        if (val == 0)
        {
            st.Text = "-";
        }
        else 
        {
            st.Text = string.Format("+{0:0}", (val));
        }
    }

    /// <summary>
    /// Rebuilds every displayed value from a detail reply. The stat builder must be cleared, given
    /// class, level, items and the optional skills and set infos, and then recalculated before any
    /// of its stats are read.
    /// </summary>
    private void refreshContent(CharDetailAns ans)
    {
        _charInfo = ans.charInfo;
        _csn = _charInfo.csn;
        _statBuilder.Clear();
        _statBuilder.SetChar(_charInfo.classType, _charInfo.level);
        _statBuilder.SetItems(_charInfo.euipqedItems, 0, null);
        if(ans.skills != null) _statBuilder.SetSkills(ans.skills);
        if(ans.setItemInfos != null) _statBuilder.SetSetItemInfos(ans.setItemInfos);
        _statBuilder.Recalculate();

        _nameValue.SetLangId(_charInfo.langId);
        _nameValue.Text = _charInfo.name;
        _levelValue.Text = string.Format(TorchStringTable.Instance.GetString("level_f", true), _charInfo.level);
        _guildNameValue.SetLangId(_charInfo.guildLangId);
        _guildNameValue.Text = _charInfo.guildName;
        _classNameValue.Text = UIUtility.GetClassName(_charInfo.classType);

        _HPValue.Text = Mathf.RoundToInt(_statBuilder.MaxHP).ToString();
        _MPValue.Text = Mathf.RoundToInt(_statBuilder.MaxMP).ToString();
        _attackValue.Text = Mathf.RoundToInt(_statBuilder.DamagePerSecond).ToString();
        // The half is added before rounding, so a fractional armor value such as 10.2 shows as 11.
        _armorValue.Text = Mathf.RoundToInt(_statBuilder.TotalArmor + 0.5f).ToString();
        // Damage reduction is a fraction shown as a percentage with one decimal, so 0.125 shows
        // "12.5%".
        _armorPct.Text = string.Format("{0:0.0}%", _statBuilder.DamageReduction * 100);
        _fireResistValue.Text = Mathf.RoundToInt(_statBuilder.FireResist).ToString();
        _iceResistValue.Text = Mathf.RoundToInt(_statBuilder.IceResist).ToString();
        _poisonResistValue.Text = Mathf.RoundToInt(_statBuilder.PoisonResist).ToString();
        _lightningResistValue.Text = Mathf.RoundToInt(_statBuilder.LightResist).ToString();

        _vsClassValue.Text = getLadderGradeString(ans.seasonLadderGrade);
        _vsKDValue.Text = getKillDeathString(ans.seasonKill, ans.seasonDeath);
        _vsHighestClassValue.Text = getLadderGradeString(ans.maxLadderGrade);
        _vsAccumKDValue.Text = getKillDeathString(ans.accumKill, ans.accumDeath);
        _vsAccumWLValue.Text = string.Format("{0}/{1}", ans.accumWin, ans.accumLose);

        setAvatarValue(_avatarDPSValue, _statBuilder.AddAvatarDPS);
        setAvatarValue(_avatarDEFValue, _statBuilder.AddAvatarArmor);
        setAvatarValue(_avatarHPValue, _statBuilder.AddAvatarHP);

        // Walks every category from Weapon to Seal. Categories in that range with no slot hit the
        // default case and are skipped, and the item levels of the filled slots are summed.
        int itemLevel = 0;
        for (TorchItemDef.ItemCategory category = TorchItemDef.ItemCategory.Weapon; category <= TorchItemDef.ItemCategory.Seal; category++)
        {
            ItemSlot slot = null;
            switch (category)
            {
                case TorchItemDef.ItemCategory.Weapon: slot = _weaponSlot; break;
                case TorchItemDef.ItemCategory.Cloth_Hair: slot = _helmetSlot; break;
                case TorchItemDef.ItemCategory.Cloth_Body: slot = _armorSlot; break;
                case TorchItemDef.ItemCategory.Cloth_Gloves: slot = _glovesSlot; break;
                case TorchItemDef.ItemCategory.Cloth_Boots: slot = _shoesSlot; break;
                case TorchItemDef.ItemCategory.Amulet: slot = _necklaceSlot; break;
                case TorchItemDef.ItemCategory.Ring: slot = _ringSlot; break;
                case TorchItemDef.ItemCategory.Talisman: slot = _amuletSlot; break;
                case TorchItemDef.ItemCategory.Wing: slot = _wingSlot; break;
                case TorchItemDef.ItemCategory.Seal: slot = _sealSlot; break;
                default: continue;
            }

            ItemInfo itemInfo = null;
            TorchItemDef.ItemData itemData = null;
            // Takes the first equipped item whose table category matches the current one.
            foreach (ItemInfo info in _charInfo.euipqedItems)
            {
                itemData = JDItemTable.GetItemData(info.itemType);
                if (itemData.category == category)
                {
                    itemInfo = info;
                    break;
                }
            }

            // itemData keeps the data of the last item examined even when none matched, so an
            // empty slot is recognized through itemInfo. An empty item list leaves both null.
            if (itemInfo == null || itemData == null)
            {
                slot.Close();
                continue;
            }
            slot.Open(itemInfo, itemData);
            itemLevel += (int)itemInfo.itemLevel;
        }
        // Shows the summed item level, for example 70 for two items of level 30 and 40.
        UIUtility.SetTextWithIconOnLeft(_itemLevelValue, itemLevel);
        refreshCommunityStatus();
    }

    /// <summary>
    /// Colors the emblem and its background from the guild mark fields. The icon sprite is switched
    /// only when the manager returns an atlas id for the mark type.
    /// </summary>
    private void GetGuildEmblem(CharBriefInfo charInfo)
    {
        GuildEmblemManager manager = GuildEmblemManager.Instance;
        if (manager == null) return;
        if (charInfo != null)
        {
            _guildEmblemBG.SetColor(manager.GetBGColor(charInfo.markBGColor));
            _guildEmblem.SetColor(manager.GetIconColor(charInfo.markColor));

            string id = manager.GetIconAtlasID(charInfo.markType);
            if (id != null)
            {
                _guildEmblem.SetAtlasMappedID(id);
            }
        }
    }

    /// <summary>
    /// Instantiates the simulated prefab for the character's class and gives it a
    /// CharacterTotalInfo built from the brief info (exp 0) plus the equipped items. It then equips
    /// the parts, starts the idle animation and disables the controller component. Finally it
    /// points the render-texture camera at the model.
    /// </summary>
    private void spawnPc(CharBriefInfo charInfo)
    {
        _pc = GameObject.Instantiate(TorchRaceContext.Instance.GetRacePrefab(charInfo.classType).racePrefab_Simulated) as Transform;
        // On failure _pc stays null, which Update and destroyPc check for.
        if (null == _pc) return;
        TorchPCSimulatedController pc = _pc.GetComponent<TorchPCSimulatedController>();
        if (null == pc) return;

        obritia.Game.CharacterTotalInfo total = new obritia.Game.CharacterTotalInfo();
        total.simpleInfo = new obritia.Game.CharacterSimpleInfo();
        total.simpleInfo.charNo = charInfo.csn;
        total.simpleInfo.exp = 0;
        total.simpleInfo.level = charInfo.level;
        total.simpleInfo.name = charInfo.name;
        total.simpleInfo.objectType = charInfo.classType;
        total.simpleInfo.slotNo = charInfo.slotNo;
        total.items.AddRange(charInfo.euipqedItems);

        pc._info = total;
        pc.EquipAllParts();
		pc.transform.position = new Vector3(-1000, -1000, -1000);
        pc.transform.localPosition = Vector3.zero;
		pc.transform.localRotation = Quaternion.Euler(0, 0, 0);
        pc.ShowWeaponEffect(false);
        pc.ApplyLegendSetItemEffect(true);
        pc.PlayNIdle();

        pc.enabled = false;

		// The character light is placed and turned 180 degrees about Y for the model's view.
		_charLight.transform.position = new Vector3(-1000, -1000, -1000);
		_charLight.localRotation = Quaternion.Euler(0, 180, 0);

        _renderTextureCamera.SetTarget(pc.transform);
    }

    /// <summary>
    /// Keeps the model active only while this dialog or the item detail dialog is nearest in the UI
    /// stack. When it becomes visible again, its idle animation is replayed.
    /// </summary>
    void Update()
    {
        if(_pc != null)
        {
            if (UIStackManager.Instance.IsNearest(gameObject) || UIStackManager.Instance.IsNearest("UISTACK_ITEMDETAIL"))
            {
                if (_pc.gameObject.activeSelf == false)
                {
                    _pc.gameObject.SetActive(true);
                    TorchPCSimulatedController controller = _pc.GetComponent<TorchPCSimulatedController>();
                    if (null != controller)
                    {
                        controller.PlayNIdle();
                    }
                }
            }
            else
            {
                _pc.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Destroys the model and clears the reference, so a later show spawns a fresh one.
    /// </summary>
    private void destroyPc()
    {
        if (null != _pc)
        {
            Destroy(_pc.gameObject);
            _pc = null;
        }
    }

    /// <summary>
    /// Brings the dialog to the front, or registers it under its hash code when it is not yet on
    /// the stack. The animated content stays hidden until a detail reply arrives, and the game is
    /// marked as stopped after saving the old flag. The dialog registers for CommClient callbacks
    /// and starts with every community button disabled.
    /// </summary>
    private void showImpl()
    {
        UIStackManager stackManager = UIStackManager.Instance;
        if (!stackManager.MakeNearest(gameObject))
        {
            stackManager.AddNearest(gameObject.GetHashCode().ToString(), gameObject, 500.0f);
        }
        _animRoot.gameObject.SetActive(false);
        gameObject.SetActive(true);
        stackManager.Position(false);
        _lastIsStopPlaying = JDConfig.Instance.IsStopPlaying;
        JDConfig.Instance.IsStopPlaying = true;
        CommClient.Instance.AddView(this);
        UIUtility.SetButtonEnabled(_whisperButton, false);
        UIUtility.SetButtonEnabled(_friendButton, false);
        UIUtility.SetButtonEnabled(_guildButton, false);
        // While a previous detail request is still running, the camera and light changes are not
        // applied again.
        if(_inTransaction) return;
        // The mask check is true only when every bit of the PC layer mask is already set.
        _isCharPCMaskAlreadyContained = ( UIManager.instance.uiCameras[0].camera.cullingMask & TorchCharacterController.charPCLayerMask ) == TorchCharacterController.charPCLayerMask;
        UIManager.instance.uiCameras[0].camera.cullingMask |= TorchCharacterController.charPCLayerMask;
        SceneManager.enableMainCharLight(false);
    }

    /// <summary>
    /// Opens by serial number; the number is kept at once for friend matching.
    /// </summary>
    protected void show(uint csn, bool isOneVsOne)
    {
        showImpl();
        _csn = csn;
        StartCoroutine(processGetCharDetail(csn, String.Empty, isOneVsOne));
    }

    /// <summary>
    /// Opens by name. _csn is 0 until the reply supplies the real serial, and 0 also selects the
    /// name-based request.
    /// </summary>
    protected void show(string charname, bool isOneVsOne)
    {
        showImpl();
        _csn = 0;
        StartCoroutine(processGetCharDetail(0, charname, isOneVsOne));
    }

    /// <summary>
    /// Undoes showImpl. The PC layer bit is removed only if showImpl added it, the main light is
    /// turned back on and the view is unregistered. The model is destroyed, the dialog is pushed
    /// farthest and the saved pause flag is restored.
    /// </summary>
    protected void hide()
    {
        if (!_isCharPCMaskAlreadyContained)
        {
            UIManager.instance.uiCameras[0].camera.cullingMask &= ~TorchCharacterController.charPCLayerMask;
        }
        SceneManager.enableMainCharLight(true);
        CommClient.Instance.RemoveView(this);
        gameObject.SetActive(false);
        destroyPc();
        UIStackManager stackManager = UIStackManager.Instance;
        stackManager.MakeFarthest(gameObject);
        JDConfig.Instance.IsStopPlaying = _lastIsStopPlaying;
    }

    /// <summary>
    /// Requests the details, by name when csn is 0 and by serial otherwise, while the spinner and
    /// busy flag are up.
    /// </summary>
    private System.Collections.IEnumerator processGetCharDetail(uint csn, string charname, bool isOneVsOne)
    {
        _inTransaction = true;
        RPCContext rpc = new RPCContext();
        TorchSpinner.Instance.ShowSpinner(true);
        if (csn == 0)
            yield return StartCoroutine(CommClient.Instance.RPC_CharDetailReq(rpc, charname, isOneVsOne));
        else
            yield return StartCoroutine(CommClient.Instance.RPC_CharDetailReq(rpc, csn, isOneVsOne));
        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

        if (rpc._errorCode != RPCContext.RPCError.OK)
        {
            // On a transport error the dialog closes only when CheckDefaultError returns true.
            if (ErrorDialog.CheckDefaultError(rpc._errorCode, null, false, false)) hide();
            yield break;
        }

        CharDetailAns ans = CommClient.Instance.Deserialize<CharDetailAns>(rpc._ans);
        if (ans.errorCode != obritia.Common.ErrorCode.OK)
        {
            ErrorDialog.ShowCommonError(ans.errorCode, null);
            hide();
            yield break;
        }

        // Outside the editor the icon assets for the character's race are loaded before the item
        // icons are built.
        if (!UnityEngine.Application.isEditor)
        {
            yield return StartCoroutine(AssetBundleManager.Instance.LoadIconAssets((TorchRaceContext.eRaceID)ans.charInfo.classType));
        }

        // The content is filled before the animated root is shown and the model is spawned.
        refreshContent(ans);
        _animRoot.gameObject.SetActive(true);
        spawnPc(ans.charInfo);

        // An empty guild name hides both emblem parts; otherwise they are shown and colored.
        if (ans.charInfo.guildName.Equals(string.Empty))
        {
            _guildEmblemBG.gameObject.SetActive(false);
            _guildEmblem.gameObject.SetActive(false);
        }
        else
        {
            _guildEmblemBG.gameObject.SetActive(true);
            _guildEmblem.gameObject.SetActive(true);
            GetGuildEmblem(ans.charInfo);
        }

        // Asks CommClient to update the friend and guild lists; list changes reach this dialog
        // through the callbacks at the top.
        yield return StartCoroutine(CommClient.Instance.Process_UpdateFriendGuildList());
    }

    /// <summary>
    /// Looks up _csn in the friend list. Whisper is enabled only for an online friend and is never
    /// disabled here, only in showImpl. Friend is enabled unless the character is already a friend.
    /// Guild invite is enabled when the shown character has no guild (gsn 0) and the local
    /// character is the guild master.
    /// </summary>
    private void refreshCommunityStatus()
    {
        bool isFriend = false;
        bool isOnline = false;
        bool isGuildMaster = false;
        List<FriendInfo> list = CommClient.Instance.GetFriendsList();
        if (list != null)
        {
            foreach (FriendInfo f in list)
            {
                if (f.csn == _csn)
                {
                    isFriend = true;
                    isOnline = f.online;
                    break;
                }
            }
        }

        if (_charInfo != null && _charInfo.gsn == 0)
        {
            FriendInfo guildMaster = CommClient.Instance.GetGuildMasterInfo();
            if (guildMaster != null && guildMaster.csn == JDGameData.GetSelCharNo())
            {
                isGuildMaster = true;
            }
        }

        if(isOnline) UIUtility.SetButtonEnabled(_whisperButton, true);
        UIUtility.SetButtonEnabled(_friendButton, !isFriend);
        UIUtility.SetButtonEnabled(_guildButton, isGuildMaster);
    }

    /// <summary>
    /// The back action closes the dialog and reports it as handled.
    /// </summary>
    public override bool OnUIStackManagerBack()
    {
        hide();
        return true;
    }

    /// <summary>
    /// Reuses the dialog tagged UISTACK_CHARDETAIL, or creates it from the cached prefab and
    /// registers it under that tag. Either way it becomes nearest before its controller is
    /// returned, and null is returned when there is no stack manager.
    /// </summary>
    private static CharDetailDialogController getCtrl()
    {
        UIStackManager stackManager = UIStackManager.Instance;
        if (stackManager != null)
        {
            GameObject obj = stackManager.ObjectByTag("UISTACK_CHARDETAIL");
            if (obj == null)
            {
                obj = stackManager.InstantiateWithCachedPrefab("Dialog_CharDetail");
                stackManager.AddNearest("UISTACK_CHARDETAIL", obj, 500.0f);
            }
            else
            {
                stackManager.MakeNearest(obj);
            }
            CharDetailDialogController ctrl = obj.GetComponent<CharDetailDialogController>();
            stackManager.Position(false);
            return ctrl;
        }
        return null;
    }

    /// <summary>
    /// The solo PVP menu state decides whether one-versus-one details are requested.
    /// </summary>
    public static void ShowCharDetail(string charName)
    {
        getCtrl().show(charName, JDConfig.Instance.IsPVP_Solo_Menu());
    }

    public static void ShowCharDetail(uint csn)
    {
        getCtrl().show(csn, JDConfig.Instance.IsPVP_Solo_Menu());
    }
}
