/*
 * Shows one download modal at a time through a single controller object kept on the UI stack: a
 * size confirmation, a progress readout or a retry prompt. Each static entry point looks up the
 * controller with getCtrl, creating it from the cached "Dialog_Download" prefab if it is absent,
 * and forwards to the matching instance method. Each show method closes the previous
 * DialogBackground through clearContent before building a new one. _state records which dialog is
 * up and, for the two yes/no dialogs, which button the user pressed. Callers read that answer only
 * by polling GetState, and Done closes the dialog, resets the state and destroys the controller.
 */
using UnityEngine;
using obritia;
using obritia.Common;

// 다운로드 dialog 
public class DownloadDialogController : UIStackContent
{
    /// <summary>
    /// STATE_INVALID is the idle value, and GetState also reports it when no controller can be
    /// obtained. Each *_WAITING value becomes the matching *_YES or *_NO only inside that dialog's
    /// button callback.
    /// </summary>
    public enum State
    {
        STATE_INVALID           = 0,
        STATE_CONFIRM_WAITING,
        STATE_CONFIRM_YES,
        STATE_CONFIRM_NO,

        STATE_DOWNLOADING,

        STATE_RETRY_WAITING,
        STATE_RETRY_YES,
        STATE_RETRY_NO
    }
    /// <summary>
    /// Holds the downloading label and percentage texts. Awake hides it, and it is shown only in
    /// STATE_DOWNLOADING.
    /// </summary>
    public GameObject       _downloadDialogContent  = null;
    public SpriteText       _ddDownloading          = null;
    public SpriteText       _ddProgress             = null;
    
    State               _state          = State.STATE_INVALID;
    /// <summary>
    /// The dialog currently on screen. clearContent closes it but keeps the reference, while done
    /// also sets it to null.
    /// </summary>
    DialogBackground    _db             = null;
    
    void Awake()
    {
        _downloadDialogContent.SetActive(false);
    }

    /// <summary>
    /// Every caller sets _state to its new value before calling this, so the progress content stays
    /// visible only when switching into the downloading view.
    /// </summary>
    void clearContent()
    {
        if (_db != null)
        {
            DialogBackground.DEFAULT_CALLBACK(_db);
        }
        _downloadDialogContent.SetActive(_state == State.STATE_DOWNLOADING);
    }

    void showConfirm(int size)
    {
        // Any confirm state returns early. Repeated calls while waiting, or after an answer, keep
        // the first dialog and its size text, and only another view or done leaves these states.
        switch(_state)
        {
            case State.STATE_CONFIRM_WAITING:
            case State.STATE_CONFIRM_YES:
            case State.STATE_CONFIRM_NO:
                return;
        }

        _state = State.STATE_CONFIRM_WAITING;
        clearContent();		// 사이즈가 바뀌었을 수도 있으니 현재것을 삭제

        TorchStringTable ts     = TorchStringTable.Instance;
        
        _db = DialogBackgroundSlim.Create();
        _db._TitleText.Text     = string.Empty;
        _db._ContentText.Text   = string.Format(ts.GetString("download_confirm_a"), size);
        _db._ContentWidth       = 540.0f;
        _db._ContentHeight      = 200.0f;
        _db._ButtonInfos        = new DialogBackground.ButtonInfo[] 
        {
            new DialogBackground.ButtonInfo( ts.GetString("no"),  "DIALOG_BACKGROUND_BACK" ), 
            new DialogBackground.ButtonInfo(ts.GetString("yes"), "DIALOG_BACKGROUND_YES")
        };

        // The result is read before DEFAULT_CALLBACK closes the dialog. Only
        // "DIALOG_BACKGROUND_YES" gives STATE_CONFIRM_YES, and "no" or any other result gives
        // STATE_CONFIRM_NO. The STATE_CONFIRM_WAITING check stops a late callback from overwriting
        // a state that has already moved on.
        _db._Callback = (DialogBackground db) => 
        {
            string result = db.Result;
            DialogBackground.DEFAULT_CALLBACK(db);
            if (_state == State.STATE_CONFIRM_WAITING)
            {
                _state = result.Equals("DIALOG_BACKGROUND_YES") ? State.STATE_CONFIRM_YES : State.STATE_CONFIRM_NO;
            }
        };

        _db.Apply();
        _db.Show(false);
    }

    void refreshProgress(float progress)
    {
        // Takes a 0 to 1 fraction and rounds it to a whole percent, so 0.456 becomes "46%".
        _ddProgress.Text = string.Format("{0:0}%", progress * 100.0f);
    }

    void showDownloading(float progress)
    {
        // Once downloading, later calls only update the text, so this can be called repeatedly
        // with the latest progress.
        if (_state == State.STATE_DOWNLOADING)
        {
            refreshProgress(progress);
            return;
        }
        
        _state = State.STATE_DOWNLOADING;
        clearContent();

        TorchStringTable ts = TorchStringTable.Instance;
        DialogBackgroundSlim db = DialogBackgroundSlim.Create();
                            db._showSeparator   = false;
        _db = db;
        _db._TitleText.Text = string.Empty;
        _db._ContentText.Text = string.Empty;
        // The dialog hosts the controller's own content object instead of text, with no buttons
        // and an empty callback, so it offers nothing to dismiss it.
        _db._ContentRoot    = _downloadDialogContent;
        _db._ContentWidth   = 460.0f;
        _db._ContentHeight  = 2.0f;
        _db._ButtonInfos    = new DialogBackground.ButtonInfo[0];

        _db._Callback = (DialogBackground bg) =>
        {
        };
        
        _db.Apply();
        _db.Show(false);

        _ddDownloading.Text = ts.GetString("downloading_assets");
        // The texts are centered while the progress reads "100%", so the layout is computed
        // against that string; the real value is written afterwards.
        refreshProgress(1.0f);

        UIUtility.AlignComponentsHorizontallyToCenter(
            new Transform[] { _ddDownloading.transform, _ddProgress.transform },
            _downloadDialogContent.transform,
            true,
            0,
            null);

        _downloadDialogContent.SetActive(true);
        refreshProgress(progress);
    }

    void showRetry()
    {
        // Uses the same guard as showConfirm: once any retry state is reached, further calls leave
        // the existing dialog alone.
        switch(_state)
        {
            case State.STATE_RETRY_WAITING:
            case State.STATE_RETRY_YES:
            case State.STATE_RETRY_NO:
                return;
        }
        
        _state = State.STATE_RETRY_WAITING;
        clearContent();

        TorchStringTable ts     = TorchStringTable.Instance;
        _db = DialogBackgroundSlim.Create();
        _db._TitleText.Text     = string.Empty;
        // The message is looked up in the string table by the error code's enum name.
        _db._ContentText.Text   = ts.GetString(ErrorCode._103_LackContentData.ToString());
        _db._ButtonInfos        = new DialogBackground.ButtonInfo[] {
            new DialogBackground.ButtonInfo( ts.GetString("no"),  "DIALOG_BACKGROUND_BACK" ), 
            new DialogBackground.ButtonInfo( ts.GetString("yes"), "DIALOG_BACKGROUND_YES")
        };

        _db._Callback = (DialogBackground db) => 
        {
            string result = db.Result;
            DialogBackground.DEFAULT_CALLBACK(db);
            if (_state == State.STATE_RETRY_WAITING)
            {
                _state = result.Equals("DIALOG_BACKGROUND_YES") ? State.STATE_RETRY_YES : State.STATE_RETRY_NO;
            }
        };          
        _db.Apply();
        _db.Show(false);
    }

    /// <summary>
    /// Closes any open dialog and returns to STATE_INVALID, which lets a later ShowConfirm or
    /// ShowRetry build a fresh dialog.
    /// </summary>
    public void done()
    {
        if (_db != null)
        {
            DialogBackground.DEFAULT_CALLBACK(_db);
            _db = null;
        }

        _state = State.STATE_INVALID;
    }

    public override bool OnUIStackManagerBack()
    {
        return true;
    }

    /// <summary>
    /// Returns the single controller registered under "UISTACK_DOWNLOAD". On first use it
    /// instantiates and registers it; otherwise it passes the existing one to MakeNearest. Returns
    /// null when the manager is null or the prefab cannot be instantiated.
    /// </summary>
    static DownloadDialogController getCtrl(UIStackManager uim)
    {
        if (uim == null) { return null; }

        const string e_tag = "UISTACK_DOWNLOAD";

        GameObject goCtrl = uim.ObjectByTag(e_tag);
        if (goCtrl == null)
        {
            goCtrl = uim.InstantiateWithCachedPrefab("Dialog_Download");
            if (goCtrl == null) 
            {
                Debug.LogError("DownloadDialogController not found");
                return null;
            }

            uim.AddNearest(e_tag, goCtrl, 0f);
        }
        else
        {
            uim.MakeNearest(goCtrl);
        }

        // Unity's bool conversion on the GameObject also treats a destroyed object as missing.
        return goCtrl ? goCtrl.GetComponent<DownloadDialogController>() : null;
    }

    /// <summary>
    /// Goes through getCtrl, so even this query creates the controller when none exists yet.
    /// </summary>
    public static State GetState()
    {
        DownloadDialogController ctrl = getCtrl(UIStackManager.Instance);
        return ctrl ? ctrl._state : State.STATE_INVALID;
    }

    public static void ShowConfirm(int size)
    {
        DownloadDialogController ctrl = getCtrl(UIStackManager.Instance);
        if (ctrl != null)
        {
            ctrl.showConfirm(size);
        }
    }

    public static void ShowDownloading(float progress)
    {
        DownloadDialogController ctrl = getCtrl(UIStackManager.Instance);

        if (ctrl != null)
        {
            ctrl.showDownloading(progress);
        }
    }

    public static void ShowRetry()
    {
        DownloadDialogController ctrl = getCtrl(UIStackManager.Instance);
        if (ctrl != null)
        {
            ctrl.showRetry();
        }
    }

    public static void Done()
    {
        UIStackManager uim = UIStackManager.Instance;
        // If no controller exists, getCtrl creates one, which is then cleaned up and destroyed
        // straight away here.
        DownloadDialogController ctrl = getCtrl(uim);

        if (ctrl != null)
        {
            ctrl.done();
            
            // The object is removed from the UI stack before it is destroyed, so the next static
            // call starts from a new instance.
            uim.RemoveByObject(ctrl.gameObject);
            GameObject.Destroy(ctrl.gameObject);
        }
    }
}
