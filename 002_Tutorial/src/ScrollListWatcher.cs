/*
 * Shows or hides the "previous" and "next" indicator objects according to how far a UIScrollList
 * is scrolled, polling the list in a coroutine every _watchInterval seconds. Apply hides both
 * groups and restarts the polling. OnEnable starts it, Start forces a restart, and OnDisable stops
 * it. onMakeTop and onMakeBottom scroll the list to either end over one second.
 */
using System.Collections;
using UnityEngine;

public class ScrollListWatcher : MonoBehaviour {
    public UIScrollList _scrollList;
    public GameObject[] _prevObj;
    public GameObject[] _nextObj;
    public bool _hideAllInTheMiddle;
    public float _objVisibleThreshold = 10;
    public float _watchInterval = 0.2f;
    private bool _started = false;

	void OnEnable()
	{
		Apply();
	}

	void OnDisable()
	{
		StopCoroutine("processWatchList");
		_started = false;
	}
	
	// Use this for initialization
	void Start () {
		Apply(true);
	}

    static private void enable(GameObject[] objs, bool b)
    {
        foreach (var i in objs)
            i.SetActive(b);
    }

	public void Apply(bool force = false){
		if(!force && _started)
			return;
        enable(_prevObj, false);
        enable(_nextObj, false);
    	StopCoroutine("processWatchList");
    	StartCoroutine("processWatchList");
	}
	
    private bool _lastNeedRefresh = false;
    private void refreshObj()
    {
        // Only a list with content outside the view is tracked; when that stops, both groups are
        // hidden once, on the change, rather than on every poll.
        var needRefresh = _scrollList != null && _scrollList.UnviewableArea > 0; 
        if (needRefresh)
        {
            // p is the scroll distance in the units of UnviewableArea; with an area of 100 and
            // threshold 10, position 0.5 gives p 50 and shows both groups, while 0.05 gives p 5
            // and shows only next.
            float p = _scrollList.ScrollPosition * _scrollList.UnviewableArea;
            bool pb = p > _objVisibleThreshold;
            bool nb = p < _scrollList.UnviewableArea - _objVisibleThreshold;
            // In this mode, scrolling in the middle hides everything, so an indicator appears only
            // within the threshold of an end.
            if(_hideAllInTheMiddle && pb && nb){
        		enable(_prevObj, false);
        		enable(_nextObj, false);
            }else{
	            enable(_prevObj, pb);
	            enable(_nextObj, nb);
            }
        }
        else if (_lastNeedRefresh != needRefresh)
        {
	        enable(_prevObj, false);
	        enable(_nextObj, false);
        }
        _lastNeedRefresh = needRefresh;
    }

    private IEnumerator processWatchList()
    {
        while (true)
        {
            refreshObj();
            // The interval is read on each pass, so a changed _watchInterval takes effect after
            // the current wait.
            yield return new WaitForSeconds(_watchInterval);
        }
    }

    void onMakeTop()
    {
        if (_scrollList != null)
            _scrollList.ScrollListTo(0, 1f);
    }

    void onMakeBottom()
    {
        if (_scrollList != null)
            _scrollList.ScrollListTo(1, 1f);
    }
}
