/*
 * Plays short banner prefabs one after another, either on the UI stack or parented under a given
 * Transform. On the stack a banner sits under a tag, which is the default tag or a per-channel
 * variant. Callers enqueue a prefab name and an optional callback that edits the new controller
 * before it plays. If a banner is already showing, the request joins that controller's _queued
 * list; otherwise the prefab is loaded asynchronously, and requests that arrive meanwhile wait in
 * a static pending list. Each banner plays its sound and animation in a coroutine, then
 * instantiates the head of its queue, hands the rest to the new controller and destroys itself, so
 * the queue travels down the chain.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BannerController : UIStackContent
{
	public BatchAnimationController _animation;
    public TileButtonHandler _touchStopArea;
	public SpriteText[] _texts;
    public GameObject[] _objs;
    public AudioClip _bannerSound;

    /// <summary>
    /// Runs on a freshly instantiated controller before it is registered and starts playing, so
    /// texts and objects can be customised per banner.
    /// </summary>
    public delegate void ModifyCallback(BannerController ctrl);

    /// <summary>
    /// True from the first line of a play coroutine until its animation ends; the Playing queries
    /// also count queued entries, so a banner that is loading its successor still reads as busy.
    /// </summary>
    private bool _playing;
    /// <summary>
    /// Non-null only while an asynchronous load started by enqueueBannerImpl is in flight; requests
    /// arriving in that window are collected here and moved to the new controller's queue when the
    /// load completes.
    /// </summary>
    private static List<BannerInfo> _pendingInfo = null;
    /// <summary>
    /// Same role as _pendingInfo, but for EnqueueBannerAt.
    /// </summary>
    private static List<BannerInfo> _pendingInfoAt;

    private class BannerInfo
    {
        public string PrefabName;
        public ModifyCallback Modifier;

        public BannerInfo(string pn, ModifyCallback m)
        {
            PrefabName = pn;
            Modifier = m;
        }
    }

    /// <summary>
    /// Requests waiting behind this banner; when it finishes, the first is instantiated and the
    /// remainder is copied into the successor's queue.
    /// </summary>
    private LinkedList<BannerInfo> _queued = new LinkedList<BannerInfo> ();
    /// <summary>
    /// Stack tag this banner is registered under; onInstantiate overwrites it so each successor
    /// keeps the channel tag of the banner it replaces.
    /// </summary>
    private string _tag = "UISTACK_BANNER";
	
    void Awake()
    {
        if (_touchStopArea != null)
        {
            _touchStopArea.AddInputDelegate(touchStopAreaInput);
        }
    }

    void OnDestroy()
    {
        if (_touchStopArea != null)
        {
            _touchStopArea.RemoveInputDelegate(touchStopAreaInput);
        }
    }

    /// <summary>
    /// A press on the stop area ends the whole chain at once: both play coroutines are stopped, and
    /// the object leaves the stack and is destroyed together with any queued requests.
    /// </summary>
    void touchStopAreaInput(ref POINTER_INFO ptr)
    {        
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS
            && ptr.targetObj == _touchStopArea)
		{
            var uim = UIStackManager.Instance;

            // Stopping by name works here because both play coroutines are started by name in play
            // and play(Transform).
            StopCoroutine("processPlay");
            StopCoroutine("processPlayAt");
            _playing = false;

			if (uim != null)
			{
				uim.RemoveByObject(gameObject);
			}

            Destroy(gameObject);
		}
    }

    void play()
    {
        StartCoroutine("processPlay");
    }

    IEnumerator processPlay()
    {
        _playing = true;

        // Waits one frame before the sound and animation start.
        yield return null;

		if (null != _bannerSound)
		{
			AudioManager.Instance.Play2DSound(_bannerSound, 1f, 1f);
		}

		yield return StartCoroutine(_animation.ProcessBatchPlay());
		_playing = false;
        var um = UIStackManager.Instance;

		if (um != null)
		{
            if (_queued.Count > 0)
            {
                var bi = _queued.First.Value;

                BannerController ctrl = null;
                // The stack entry is removed only inside the callback, right before the successor
                // is added, so the tag stays occupied while the next prefab loads and new requests
                // keep joining _queued; the copy loop below passes those on as well.
                yield return StartCoroutine(um.ProcessInstantiateWithCachedPrefab(bi.PrefabName, delegate(GameObject bannerObj)
                {
                    um.RemoveByObject(gameObject);

                    ctrl = onInstantiate(um, bannerObj, bi.PrefabName, bi.Modifier, _tag);
                }));

                _queued.RemoveFirst();

                // If the successor could not be created, the remaining requests are dropped along
                // with this object.
                if (ctrl != null)
                {
                    foreach (var info in _queued)
                    {
                        ctrl._queued.AddLast(info);
                    }
                }
            }
            else
            {
                um.RemoveByObject(gameObject);
            }
		}

        Destroy(gameObject);
    }

    public override bool OnUIStackManagerBack()
    {
        return false;
    }

    /// <summary>
    /// Reports whether the default-tag banner is playing or has requests waiting; returns false
    /// when no such banner is on the stack.
    /// </summary>
    public static bool Playing()
    {
        var um = UIStackManager.Instance;

        if (um != null)
        {
            var obj = um.ObjectByTag("UISTACK_BANNER");
            if (null != obj)
            {
                var ctrl = obj.GetComponent<BannerController>();
                return (ctrl._queued.Count > 0 || ctrl._playing);
            }
        }

        return false;
    }

    /// <summary>
    /// Builds the tag from the default tag, an underscore and the number; for example, channel 2
    /// gives UISTACK_BANNER_2, which matches banners enqueued with EnqueueChannelBanner and the
    /// string "2".
    /// </summary>
    public static bool Playing(int channelNum)
    {
        var uim = UIStackManager.Instance;

        if (uim != null)
        {
            var obj = uim.ObjectByTag("UISTACK_BANNER" + "_" + channelNum);
            if (null != obj)
            {
                var ctrl = obj.GetComponent<BannerController>();
                return (ctrl._queued.Count > 0 || ctrl._playing);
            }
        }

        return false;
    }

    public static bool Playing(Transform at)
    {
        // Searches the Transform itself and all its descendants, unlike getCtrl, which checks only
        // direct children.
        var ctrl = at.GetComponentInChildren<BannerController>();
        if (ctrl != null)
        {
            return (ctrl._queued.Count > 0 || ctrl._playing);
        }

        return false;
    }

    /// <summary>
    /// Synchronous variant that uses the default tag; it returns null if the prefab cannot be
    /// instantiated or lacks a BannerController, and in that case nothing is added to the stack.
    /// </summary>
    static BannerController startBanner(UIStackManager um, string prefabName, ModifyCallback mc)
    {
		var bannerObj = um.InstantiateWithCachedPrefab(prefabName);
		if (bannerObj == null)
			return null;

		var ctrl = bannerObj.GetComponent<BannerController>();
		if (ctrl == null)
			return null;

		if (mc != null)
		{
			mc(ctrl);
		}

		um.AddNearest ("UISTACK_BANNER", bannerObj);
		um.Position ();
		ctrl.play ();

        return ctrl;
    }

    /// <summary>
    /// Shared by the async load path and the chaining step: it stores the tag, applies the
    /// modifier, registers the banner nearest on the stack, repositions the stack and starts
    /// playback.
    /// </summary>
    static BannerController onInstantiate(UIStackManager um, GameObject bannerObj, string prefabName, ModifyCallback mc, string tag)
    {
		if (bannerObj == null)
			return null;

		var ctrl = bannerObj.GetComponent<BannerController>();
		if (ctrl == null)
			return null;

		ctrl._tag = tag;

		if (mc != null)
		{
			mc(ctrl);
		}

		um.AddNearest (tag, bannerObj);
		um.Position ();
		ctrl.play ();

		return ctrl;
    }

    /// <summary>
    /// Example: three EnqueueBanner calls in one frame with no banner shown. The first starts the
    /// async load of A and creates the pending list, and B and C are stored in that list. When A
    /// arrives, B and C are moved to A's queue, so they play after A in call order.
    /// </summary>
    static void enqueueBannerImpl(string prefabName, ModifyCallback mc, string tag)
    {
		var um = UIStackManager.Instance;
		if (um != null)
		{
            var bannerObj = um.ObjectByTag(tag);
            if (null != bannerObj)
            {
                var ctrl = bannerObj.GetComponent<BannerController>();
                ctrl._queued.AddLast(new BannerInfo(prefabName, mc));
                return;
            }

			if (_pendingInfo != null)
			{
				_pendingInfo.Add(new BannerInfo(prefabName, mc));
			}
			else
			{
				_pendingInfo = new List<BannerInfo>();

				um.InstantiateWithCachedPrefabAsync(prefabName, delegate(GameObject bObj)
				{
					var ctrl = onInstantiate(um, bObj, prefabName, mc, tag);

					// The pending list is cleared even when the load produced no controller, which
					// drops its entries but lets the next request start a fresh load.
					if (_pendingInfo != null)
					{
						if (ctrl != null)
						{
							foreach (var info in _pendingInfo)
							{
								ctrl._queued.AddLast(info);
							}
						}

						_pendingInfo = null;
					}
				});
			}
		}
    }

    public static void EnqueueBanner(string prefabName, ModifyCallback mc = null)
    {
        enqueueBannerImpl(prefabName, mc, "UISTACK_BANNER");
    }

    public static void EnqueueChannelBanner(string prefabName, string channel, ModifyCallback mc = null)
    {
        enqueueBannerImpl(prefabName, mc, "UISTACK_BANNER" + "_" + channel);
    }

    void play(Transform at)
    {
        StartCoroutine("processPlayAt", at);
    }

    /// <summary>
    /// Same flow as processPlay, but for banners parented under a Transform instead of stacked. The
    /// stack entry is removed up front, and queued prefabs are tried in order until one
    /// instantiates.
    /// </summary>
    IEnumerator processPlayAt(Transform at)
    {
        _playing = true;

        yield return null;

        if (null != _bannerSound)
        {
            AudioManager.Instance.Play2DSound(_bannerSound, 1f, 1f);
        }

        yield return StartCoroutine(_animation.ProcessBatchPlay());
        _playing = false;
        var um = UIStackManager.Instance;

        if (um != null)
        {
            um.RemoveByObject(gameObject);

            while (_queued.Count > 0)
            {
                var bi = _queued.First.Value;

                BannerController ctrl = null;
                // Instantiates under at with the same flag value that EnqueueBannerAt passes.
                yield return StartCoroutine(UIStackManager.Instance.ProcessInstantiateWithCachedPrefab(bi.PrefabName, delegate(GameObject bannerObj)
                {
                    ctrl = onInstantiate(at, bannerObj, bi.PrefabName, bi.Modifier);
                }, false, at));

                _queued.RemoveFirst();

                if (ctrl != null)
                {
                    foreach (var info in _queued)
                    {
                        ctrl._queued.AddLast(info);
                    }

                    // Stops after the first successful successor; that controller now owns the
                    // rest of the queue and continues the chain.
                    break;
                }
            }
        }

        Destroy(gameObject);
    }

    static BannerController onInstantiate(Transform at, GameObject bannerObj, string prefabName, ModifyCallback mc)
    {
        if (bannerObj == null)
            return null;

        var ctrl = bannerObj.GetComponent<BannerController>();
        if (ctrl == null)
            return null;

        if (mc != null)
        {
            mc(ctrl);
        }

        ctrl.play(at);

        return ctrl;
    }

    /// <summary>
    /// Returns the first direct child of at that carries a BannerController, or null; deeper
    /// descendants are not checked.
    /// </summary>
    static BannerController getCtrl(Transform at)
    {
        for (int i = 0; i < at.childCount; i++)
        {
            var child = at.GetChild(i);
            var ctrl = child.GetComponent<BannerController>();
            if (ctrl != null)
                return ctrl;
        }

        return null;
    }

    /// <summary>
    /// Appends to the banner already under at, or starts an async load. The load's callback plays
    /// the new banner under at and moves the requests gathered in _pendingInfoAt into its queue.
    /// </summary>
    public static void EnqueueBannerAt(Transform at, string prefabName, ModifyCallback mc = null)
    {
        var ctrl = getCtrl(at);

        if (ctrl != null)
        {
            ctrl._queued.AddLast(new BannerInfo(prefabName, mc));
        }
        else
        {
            if (_pendingInfoAt != null)
            {
                _pendingInfoAt.Add(new BannerInfo(prefabName, mc));
            }
            else
            {
                _pendingInfoAt = new List<BannerInfo>();
                UIStackManager.Instance.InstantiateWithCachedPrefabAsync(prefabName, delegate(GameObject bannerObj)
                {
                    var commiter = onInstantiate(at, bannerObj, prefabName, mc);

                    if (_pendingInfoAt != null)
                    {
                        if (commiter != null)
                        {
                            foreach (var info in _pendingInfoAt)
                            {
                                commiter._queued.AddLast(info);
                            }
                        }

                        _pendingInfoAt = null;
                    }
                }, false, at);
            }
        }
    }
}
