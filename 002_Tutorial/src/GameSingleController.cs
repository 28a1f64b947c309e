/*
 * Runs the single-play HUD: the rage gauge with its flush animation, a combo counter of up to
 * three digits, the latest chat line and the auto-play toggle. Awake registers the object as a
 * chat client view and OnDestroy removes it, and DisplayMessage shows incoming chat. The
 * RageActive setter swaps the gauge tiles and starts or stops the flush animation. The RageGauge
 * setter clamps its value, trims the foreground and, while rage is active, moves the flush
 * animation to the top of the fill.
 */
using UnityEngine;

public class GameSingleController : GameCommonController, CommClient.IUIObject {
  // ragebar
  public AutoSimpleSprite     _rageGaugeBG;
  public AutoSimpleSprite     _rageGaugeFG;
  public float                _rageGaugeOffsetTop;
  public float                _rageGaugeOffsetBottom;

  public TileAnimationHandler _rageFlushAnim;

  [System.Serializable]
  public class RageComboNumber {
    public AutoSimpleSprite       Number;
    public SpriteTransitionHandler  Anim;

    /// <summary>
    /// An index of -1 keeps the current tile and only replays the animation. Hide disables just the
    /// number sprite.
    /// </summary>
    public void Show(int index = -1) {
      if (index >= 0) {
        this.Number.TileIndex = index;
      }
      this.Anim.Play(0.0f);
    }
    public void Hide() {
      this.Number.gameObject.SetActive(false);
    }
  }
  public RageComboNumber      _rageComboX;
  public RageComboNumber      _rageCombo1;
  public RageComboNumber      _rageCombo10;
  public RageComboNumber      _rageCombo100;

  public SpriteText           _recentChat;
  public SpriteTransitionHandler _recentChatAnim;
  public BatchAnimationController _autoAnim;

  public SpriteText           _challengeText;
  public AutoSimpleSprite     _challengeIcon;

  public TileButtonHandler        _MPPotionButton;
  public SpriteText               _MPPotionCool;
  public TileButtonHandler        _HPPotionButton;
  public SpriteText               _HPPotionCool;

  public GameObject               _pauseMenu;
  public TileButtonHandler        _pauseContinueButton;
  public TileButtonHandler        _pauseGiveUpButton;
  public TileButtonHandler        _pauseCameraButton;


  /// <summary>
  /// Active uses tiles 2 and 3, inactive uses 0 and 1. Tiles and the flush animation change only
  /// when the value changes, but the base setter runs every time.
  /// </summary>
  public override bool RageActive {
    get { 
      return this._rageActive; 
    }
    set { 
      if (this._rageActive != value) { 
        if (value) {
          this._rageGaugeBG.TileIndex = 2;
          this._rageGaugeFG.TileIndex = 3;
        }
        else {
          this._rageGaugeBG.TileIndex = 0;
          this._rageGaugeFG.TileIndex = 1;
        }
        base.RageActive = value;
        this.refreshFlushAnimation();
        return;
      }
      base.RageActive = value; 
    }
  }

  /// <summary>
  /// Shows the flush at the current fill height and starts it only if it is not already playing;
  /// off, it is stopped and hidden.
  /// </summary>
  protected void refreshFlushAnimation() {
    if (this._rageActive) {
      this._rageFlushAnim.gameObject.SetActive(true);
      this.repositionFlushAnimation();
      if (!this._rageFlushAnim.Playing) {
        this._rageFlushAnim.Play(0.0f);
      }
    }
    else {
      this._rageFlushAnim.Stop();
      this._rageFlushAnim.gameObject.SetActive(false);
    }
  }

  protected void repositionFlushAnimation() {
    Vector3 pos = this._rageFlushAnim.transform.localPosition;
    // Top offset, minus the unfilled share of the usable height, plus half the flush height. With
    // height 200, offsets 10 and 10 and gauge 0.25, the result is 10 - 135 + Height/2.
    pos.y   = this._rageGaugeOffsetTop
      - (this._rageGaugeFG.height - this._rageGaugeOffsetTop - this._rageGaugeOffsetBottom)
        * (1.0f - this._rageGauge)
      + this._rageFlushAnim.Height / 2.0f;
    this._rageFlushAnim.transform.localPosition = pos;
  }

  protected float _rageGauge   = 0.0f;
  public float RageGauge {
    get { 
      return this._rageGauge; 
    }
    set {
      // Out-of-range values clamp to 0..1. The fill covers only the usable height above the bottom
      // offset, so with height 200 and offsets 10/10, 0.5 gives 0.5 and 1.0 gives 0.95.
      this._rageGauge = Mathf.Clamp01(value);
      float fill = (this._rageGaugeFG.height 
        - this._rageGaugeOffsetTop 
        - this._rageGaugeOffsetBottom)
        * this._rageGauge;
      fill  = (fill + this._rageGaugeOffsetBottom) / this._rageGaugeFG.height;
      this._rageGaugeFG.TruncateTop(fill);
      if (this._rageActive) {
        this.repositionFlushAnimation();
      }
    }
  }

  protected int _rageComboCount = 0;
  /// <summary>
  /// Negative values become 0, and 0 hides every digit. The leading digit always goes to
  /// _rageCombo100: 7 shows 7 there, 42 shows 4 and 2 on _rageCombo100 and _rageCombo10, and 356
  /// fills all three slots.
  /// </summary>
  public int RageComboCount {
    get { 
      return this._rageComboCount; 
    }
    set {
      this._rageComboCount = value;
      if (this._rageComboCount < 0) {
        this._rageComboCount = 0;
      }

      if (this._rageComboCount == 0) {
        this._rageComboX.Hide();
        this._rageCombo1.Hide();
        this._rageCombo10.Hide();
        this._rageCombo100.Hide();
      }
      else {
        this._rageComboX.Show();
        if (this._rageComboCount < 10) {
          this._rageCombo1.Hide();
          this._rageCombo10.Hide();
          this._rageCombo100.Show(this._rageComboCount);
        }
        else if (this._rageComboCount < 100) {
          this._rageCombo1.Hide();
          this._rageCombo10.Show(this._rageComboCount % 10);
          this._rageCombo100.Show(this._rageComboCount / 10);
        }
        else {
          this._rageCombo1.Show(this._rageComboCount % 10);
          this._rageCombo10.Show((this._rageComboCount / 10) % 10);
          this._rageCombo100.Show(this._rageComboCount / 100);
        }
      }
    }
  }

	/// <summary>
	/// Registering here and removing in OnDestroy keeps the chat client from holding a destroyed
	/// view.
	/// </summary>
	private void Awake() {
    CommClient   client  = CommClient.Instance;
    if (client != null) {
		  client.AddView(this);
    }
	}

	private void OnDestroy() {
    CommClient   client  = CommClient.Instance;
    if (client != null) {
		  client.RemoveView(this);
    }
	}

  private void onPauseButton() {
  }

  private void onChatButton() {
    ChattingController.ShowChattingForInGame();
  }

  /// <summary>
  /// Works only in normal single mode with a local player; the auto animation follows the toggled
  /// state.
  /// </summary>
  private void onAutoButton() {
    if (!JDConfig.Instance.IsSingleNormal()) {
      return;
    }

    Transform mobj = ObjectManager.Instance.GetLocalPC();
    if (mobj == null) {
      return;
    }
    TorchPCLocalController   local = mobj.GetComponent<TorchPCLocalController>();

    local.ToggleAutoControl();
    if (local.IsAutoControl()) {
      this._autoAnim.Play(0.0f);
    }
    else {
      this._autoAnim.Stop();
    }
  }

  private void onPauseContinueButton() {
  }

  private void onPauseGiveUpButton() {
  }
    
	private void onPauseCameraButton() {
	}

	public void UpdateFriendsList() {
	}

	public void UpdateGuildMemberList() {
	}

	/// <summary>
	/// Chat items flagged as errors are ignored; others show as "[sender] message" and replay the
	/// chat animation.
	/// </summary>
	public void DisplayMessage(CommClient.ChatItem chatItem) {
    if (chatItem.error) {
      return;
    }
    this._recentChat.Text = string.Format(
      "[{0}] {1}", 
      chatItem.sender, 
      chatItem.msg);
    this._recentChatAnim.Play(0.0f);
	}

	public void SelectWhisperTarget(uint csn, string charName, obritia.Common.Lang langId) {
	}

	public void InviteUser(CommClient.InviteState state, 
    obritia.Common.FriendInfo info, uint roomNo, obritia.Game.MatchType matchType,
    uint energyTicket, uint crackIndex, uint crackLevel) {
	}
}
