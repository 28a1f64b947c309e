/*
 * Shows queued tutorial narration, one title and description at a time, in a singleton dialog.
 * EnqueueScenario shows an item at once when the dialog is idle and queues it otherwise.
 * SwitchContext swaps the text and stamps the switch time. A background touch is ignored for
 * _delay seconds after a switch; after that it runs the current item's end callback or advances
 * with MoveNext. MoveNext hides the dialog and clears the current item when the queue is empty.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScenarioDialogController : MonoBehaviour {
    private const string TAG = "SCENARIO_DIALOG";

    public delegate void OnScenarioEnd();

    internal class ScenarioContext {
        public string _title;
        public string _desc;
        public string _thumbnail;
        public OnScenarioEnd _endDelegate;
        /// <summary>
        /// Set once the end callback has run, so SwitchContext does not run it a second time.
        /// </summary>
        public bool _ended;
    }

    private static ScenarioDialogController _instance;
    public static ScenarioDialogController Instance {
        get {
            if (null == _instance) {
                _instance = FindObjectOfType(typeof(ScenarioDialogController)) as ScenarioDialogController;

                //or, if that fails, load it from our resources directory
                if (_instance == null) {
                    GameObject go = Resources.Load("UI_ScenarioDialog") as GameObject;
                    GameObject instance = (GameObject)Instantiate(go);

                    _instance = instance.GetComponent<ScenarioDialogController>();
                }
            }

            return _instance;
        }
    }

    public SpriteText       _title;
    public SpriteText       _desc;
    public float            _delay = 0.5f;
    public AutoSimpleSprite _thumbnail;

    private Queue<ScenarioContext> _queue = new Queue<ScenarioContext>();
    private ScenarioContext        _currCtx;
    /// <summary>
    /// Time of the last text swap, used by OnBackgroundTouch to ignore touches that come too soon.
    /// </summary>
    private DateTime               _switchTime;

    private void Awake() {
        _instance = this;
        DontDestroyOnLoad(gameObject);
        DontDestroyOnLoad(this);

        transform.parent = UIRootController.Instance.gameObject.transform;
        transform.localEulerAngles = Vector3.zero;
        transform.localPosition = new Vector3(0, 0, 5f);
        
        // Maps screen points (0,0) and (pixelWidth,0) to world space to get the visible width. The
        // description may use that width minus the thumbnail and a 150-unit margin. For example,
        // 1136 - 200 - 150 = 786.
        Vector3 vTopLeft = Vector3.zero;
        Vector3 vDownRight = Vector3.zero;
        Camera cam = UIManager.instance.uiCameras[0].camera;
        vDownRight.x = cam.pixelWidth;
        
        vTopLeft = cam.ScreenToWorldPoint(vTopLeft);
        vDownRight = cam.ScreenToWorldPoint( vDownRight );

        _desc.maxWidth = (vDownRight - vTopLeft).magnitude - (float)_thumbnail.width - 150f;

        SetNPCByLangID();
    }

    private void SetNPCByLangID()
    {
        // Tile 1 is used when the config reports East Asia, tile 0 otherwise.
        if (JDConfig.Instance.IsEastAsia())
        {
            _thumbnail.TileIndex = 1;
        }
        else
        {
            _thumbnail.TileIndex = 0;
        }
    }

    private void OnEnable() {
        if ( UIManager.Exists() )
        {
            UIStackManager stack = UIStackManager.Instance;
            if ( null != stack )
            {
                stack.AddNearest ( TAG, gameObject );
                stack.Position();
            }
        }
    }

    private void OnDisable() {
        if ( UIManager.Exists() )
        {
            UIStackManager stack = UIStackManager.Instance;
            if ( null != stack )
            {
                stack.RemoveByTag ( TAG );
            }
        }
    }

    public void EnqueueScenario(string title, string desc, string thumbnail, OnScenarioEnd endDelegate) {
        ScenarioContext ctx   = new ScenarioContext();
        ctx._title            = title;
        ctx._desc             = desc;
        ctx._thumbnail        = thumbnail;
        ctx._endDelegate      = endDelegate;

        // Activating the dialog triggers OnEnable, which pushes it onto the UI stack.
        gameObject.SetActive(true);

        // An item is shown at once only when nothing is displayed and nothing is waiting, so queue
        // order is kept.
        if (_currCtx == null && _queue.Count == 0) {
            SwitchContext(ctx);
        }
        else {
            _queue.Enqueue(ctx);
        }
    }

    private void SwitchContext(ScenarioContext ctx) {
        _switchTime = DateTime.Now;

        // The outgoing scenario's end delegate runs here, unless it has already run for that
        // scenario.
        if (_currCtx != null && _currCtx._endDelegate != null && !_currCtx._ended) {
            _currCtx._ended = true;
            _currCtx._endDelegate();
        }

        _currCtx = ctx;

        _title.Text = ctx._title;
        _desc.Text = ctx._desc;
    }

    private void OnBackgroundTouch() {
        // With the default _delay of 0.5, touches within 500 ms of a switch are ignored.
        if ((DateTime.Now - _switchTime).TotalMilliseconds < _delay * 1000f) {
            return;
        }

        if (_currCtx == null) {
            return;
        }

        // When an end callback exists, it runs and this method does not advance. Moving on is left
        // to a MoveNext call.
        if (_currCtx._endDelegate != null) {
            _currCtx._ended = true;
            _currCtx._endDelegate();
        }
        else {
            MoveNext();
        }
    }

    /// <summary>
    /// Shows the next queued item, or deactivates and resets the dialog when none remain.
    /// </summary>
    public void MoveNext() {
        if (_queue.Count == 0) {
            gameObject.SetActive(false);
            _currCtx = null;
            return;
        }

        SwitchContext(_queue.Dequeue());
    }
}
