/*
 * Runs an in-game dialog with two panels. The resurrect panel has a per-second countdown and
 * give-up and resurrect buttons; the pause panel has continue and exit buttons. Each button
 * callback disables its button before acting, so a second press is ignored. The countdown
 * coroutine lowers the shared _currCountDown and ends in giveUp, which hides the dialog and makes
 * the local player give up. Pressing resurrect stops that coroutine by name first. Subclasses
 * supply exitImpl and may override hideImpl.
 */
using UnityEngine;
using System.Collections;

public abstract class GameResurrectDialogControllerBase : UIStackContent
{
    public AutoSimpleSprite _countDigit;
    public SpriteTransitionHandler _countAnim;

    public Transform _resurrectPos;
    public TileButtonHandler _giveUpButton;
    public TileButtonHandler _resurrectButton;
    public AutoSimpleSprite _resurrectPrice;
    public SpriteText _resurrectLeft;

    public Transform _pausePos;
    public TileButtonHandler _continueButton;
    public TileButtonHandler _exitButton;

    /// <summary>
    /// Starts at -1, so a countdown started without setting it first skips the loop and gives up at
    /// once.
    /// </summary>
    protected int _currCountDown = -1;

    #region CALLBACKS
    private void onGiveUpButton()
    {
        if (!_giveUpButton.controlIsEnabled)
            return;

        UIUtility.SetButtonEnabled(_giveUpButton, false);

        giveUp();
    }

    private void onResurrectButton()
    {
        if (!_resurrectButton.controlIsEnabled)
            return;

        UIUtility.SetButtonEnabled(_resurrectButton, false);

        // The countdown is stopped first so it cannot reach giveUp while the resurrect coroutine
        // runs; both are started by string name, so the same string stops them.
        StopCoroutine("processCountDown");
        StartCoroutine("processResurrect");
    }

    private void onContinue()
    {
        if (!((Component)_pausePos).gameObject.activeSelf ||
            !_continueButton.controlIsEnabled)
            return;

        hideImpl(UIStackManager.Instance, false);
    }

    private void onExit()
    {
        if (!((Component)_pausePos).gameObject.activeSelf ||
            !_exitButton.controlIsEnabled)
            return;

        UIUtility.SetButtonEnabled(_exitButton, false);
        exitImpl();
    }
    #endregion

    #region VIRTUAL_METHODS
    virtual protected void hideImpl(UIStackManager uim, bool destroy)
    {
        gameObject.SetActive(false);
        JDConfig.Instance.SetMenuPhase(false, true);

        // The object is removed from the stack before Destroy; with destroy false it stays alive
        // and only goes inactive.
        if (uim != null && destroy)
        {
            uim.RemoveByObject(gameObject);
            Destroy(gameObject);
        }
    }

    abstract protected void exitImpl();
    #endregion

    #region IMPL

    protected void resumeCountDown()
    {
        StartCoroutine("processCountDown");
    }

    protected void giveUp()
    {
        StopCoroutine("processCountDown");
        hideImpl(UIStackManager.Instance, false);

        TorchPCLocalController pc =
            ((Component)ObjectManager.Instance.GetLocalPC()).GetComponent<TorchPCLocalController>();
        pc.GiveUp();
    }

    protected IEnumerator processCountDown()
    {
        IsometricCameraController camCtrl = ((Component)Camera.main.transform).GetComponent<IsometricCameraController>();

        // From 3, the digits 3, 2, 1 and 0 show about a second apart, then giveUp runs; cinematic
        // mode holds the count before each digit.
        while (_currCountDown >= 0)
        {
            while (camCtrl != null && camCtrl.IsInCinematicMode())
                yield return null;

            _countDigit.TileIndex = _currCountDown;
            _countAnim.Play();

            yield return new WaitForSeconds(1.0f);

            --_currCountDown;
        }

        giveUp();
    }
    #endregion

    #region ISCENEBACK_INTERFACE
    public override bool OnUIStackManagerBack()
    {
        if (((Component)_resurrectPos).gameObject.activeSelf)
        {
            onGiveUpButton();
        }
        else if (((Component)_pausePos).gameObject.activeSelf)
        {
            onContinue();
        }

        // Always reports the back press as handled, even when neither panel is active.
        return true;
    }
    #endregion
}
