/*
 * Shows queued notice messages one at a time in a single banner object, fading each in, holding it
 * and fading it out. QueueMessage appends to a list, and a coroutine started in Awake polls that
 * list every frame. It takes the oldest item, instantiates the banner prefab on first use and runs
 * the item's own coroutine to completion before taking the next. LateUpdate keeps the visible
 * banner placed relative to the first UI camera, and a scene load hides the banner and drops
 * pending messages.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// NoticeManager. 공지 메시지를 차례대로 표시한다.
/// 바인딩 : Banner_Notice
/// 바인딩정보 : 
///     SpriteText (0) : 메시지.
/// </summary>
public class NoticeManager : MonoBehaviour
{
    public enum NoticeType {
        e_OpNotice = 0,
        e_SystemNotice,
        e_Etc
    }

    /// <summary>
    /// Each queued notice supplies a coroutine that displays it on the shared banner object passed
    /// in.
    /// </summary>
    private abstract class MessageItem {
        public abstract IEnumerator process( GameObject titleObj );
        public virtual void SetVisible( bool b ) {
        }
    }
    
    private class TextMessageItem : MessageItem {
        protected string title_;
        protected NoticeType type_;
        protected float duration_;

        public TextMessageItem(string title, NoticeType type, float duration) {
            this.title_ = title;
            this.type_ = type;
            this.duration_ = duration;
        }

        /// <summary>
        /// Expects the banner to hold a SpriteRoot on itself and a SpriteText on its first child.
        /// </summary>
        public override IEnumerator process( GameObject titleObj ) {
            
            SpriteRoot btn = titleObj.transform.GetComponent<SpriteRoot>();
            SpriteText txt = titleObj.transform.GetChild(0).GetComponent<SpriteText>();

            string header = string.Empty;
            // Operator and system notices get a bracketed localized prefix; e_Etc gets none.
            switch( this.type_ ) {
            case NoticeType.e_OpNotice        :
                header = "[" + TorchStringTable.Instance.GetString( "op_notice", true ) + "] ";
                break;
            case NoticeType.e_SystemNotice        :
                header = "[" + TorchStringTable.Instance.GetString( "notice", true ) + "] ";
                break;
            }
                
            titleObj.gameObject.SetActiveRecursively(true);
            txt.Text = header + this.title_;

            // 텍스트 표시.
            Color fadeTextClr = Color.white;
            fadeTextClr.a = 0f;
            // Fades from transparent to opaque white over 0.3 seconds while the hold wait runs.
            // With the default duration of 2, the text is fully shown for about 1.7 seconds, fades
            // out for 0.3, then leaves a 0.4 second gap: about 2.7 seconds per message.
            FadeSprite.Do(btn, EZAnimation.ANIM_MODE.FromTo, fadeTextClr, Color.white, EZAnimation.linear, 0.3f, 0f);
            yield return new WaitForSeconds(this.duration_);
            FadeSprite.Do(btn, EZAnimation.ANIM_MODE.FromTo, Color.white, fadeTextClr, EZAnimation.linear, 0.3f, 0);
            yield return new WaitForSeconds(0.3f);
            titleObj.gameObject.SetActive(false);
            yield return new WaitForSeconds(0.4f);
        }
    }
    
    //-----------------------
    

    static private GameObject _titlePrefab;
    /// <summary>
    /// Static, so one banner instance is created lazily and reused for every message.
    /// </summary>
    static private GameObject _titleObj;
    bool _isShowing;

    /// <summary>
    /// Pending messages in arrival order; the one on screen has already been removed from this
    /// list.
    /// </summary>
    List<MessageItem>  _messages = new List<MessageItem>();
    MessageItem _curItem;

    static NoticeManager _instance = null;
    /// <summary>
    /// Same find-or-create pattern as the other singleton: Awake assigns _instance during
    /// AddComponent, then the search runs again.
    /// </summary>
    public static NoticeManager Instance {
        get {
            if( _instance == null ) {
                _instance = FindObjectOfType( typeof( NoticeManager ) ) as NoticeManager;
                if( _instance == null ) {
                    GameObject obj = new GameObject();
                    obj.AddComponent<NoticeManager>();
                    obj.name = "NoticeManager";
                    _instance = FindObjectOfType( typeof( NoticeManager ) ) as NoticeManager;
                }
            }

            return _instance;
        }
    }
    
    void Awake() {
        _instance = this;
        DontDestroyOnLoad(this.gameObject);
        _titlePrefab = Resources.Load("Banner_Notice") as GameObject;
        // The display loop runs for the life of this component.
        StartCoroutine("Process_ShowMessage");
    }

    /// <summary>
    /// On every scene load the current banner is hidden and all pending messages are discarded.
    /// </summary>
    void OnLevelWasLoaded( int level ) {
        this.Show( false );
        this.Clear();
    }

    /// <summary>
    /// Resets the showing flag and current item, empties the queue, and deactivates the banner if
    /// it exists.
    /// </summary>
    public void Clear() {
        this.StopCoroutine( "Process_ShowMessge" );
        this._isShowing = false;
        this._curItem = null;
        this._messages.Clear();

        if( null != _titleObj ) {
            _titleObj.SetActiveRecursively( false );
        }
    }

    /// <summary>
    /// Defaults give no header and a two-second hold.
    /// </summary>
    public void QueueMessage(string title, NoticeType type = NoticeType.e_Etc, float duration = 2f) {
        this._messages.Add(new TextMessageItem(title, type, duration));
    }
    
    public bool IsShowing() {
        return this._isShowing;
    }

    /// <summary>
    /// Counts only pending messages, so this is true while the last message is still on screen;
    /// IsShowing covers that case.
    /// </summary>
    public bool Empty() {
        return ( this._messages.Count == 0 ) ? true : false;
    }

    //------------------------------
    private void Show(bool isShow) {
        // Does nothing when no message is being displayed.
        if(this._curItem == null) {
            return;
        }

        _titleObj.SetActiveRecursively(isShow);

        if(this._curItem != null) {
            this._curItem.SetVisible( isShow );
        }
    }
    
    void LateUpdate() {
        // While the banner is active and the first UI camera exists, the banner is briefly
        // parented to the camera and given the prefab's local position and rotation. It is then
        // parented back under this object. Reparenting keeps the world pose, so the banner stays
        // placed relative to the camera.
        if( _titleObj != null && _titleObj.activeSelf == true && null != UIManager.instance.uiCameras[0].camera ) {
            _titleObj.transform.parent = UIManager.instance.uiCameras[0].camera.transform;
            _titleObj.transform.localPosition = _titlePrefab.transform.localPosition;
            _titleObj.transform.localRotation = _titlePrefab.transform.localRotation;
            _titleObj.transform.parent = this.transform;
        }
    }

    IEnumerator Process_ShowMessage() {
        while(true) {
            // With nothing queued, waits one frame and checks again.
            if(this._messages.Count == 0) {
                yield return null;
                continue;
            }
                
            this._isShowing = true;
            MessageItem item = this._messages[0];
            this._curItem = item;
            this._messages.RemoveAt(0);

            if( null == _titleObj ) {
                _titleObj = Instantiate(_titlePrefab) as GameObject;
            }

			IEnumerator proc = item.process( _titleObj );

            // Steps the item's coroutine by hand and yields each value it produces. This makes the
            // loop wait out every WaitForSeconds inside process before taking the next item.
            while( proc.MoveNext() ) {
                yield return proc.Current;
            }

            this._isShowing = false;
            this._curItem = null;
        }
   	}
}
