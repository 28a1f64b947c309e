/*
 * Keeps an ordered stack of UI objects, each with a tag and a minimum depth gap, and places them
 * along the first UI camera's view axis between StackNear and StackFar. The farthest entry sits at
 * the head of the list and the nearest at the tail. Two dictionaries map tags and objects to the
 * same linked-list node, so lookups and moves avoid scanning the list; every add, move or remove
 * must keep the list and both maps in step. Adds and moves set a dirty flag, and Position consumes
 * it by recomputing each entry's z and dropping entries whose object was destroyed. Update sends
 * Escape presses or triggered back requests to UIStackContent handlers from nearest to farthest,
 * and the manager also instantiates prefabs from a preloader, a local cache or Resources.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIStackManager : MonoBehaviour
{
    #region Classes and Delegates
    /// <summary>
    /// One stack entry. PrefabName is read only for entries listed in StaticStackInfo; entries
    /// added at runtime leave it empty.
    /// </summary>
    [System.Serializable]
    public class StackInfo
    {
        public GameObject Obj;
        public string Tag;
        public string PrefabName;
        /// <summary>
        /// Extra distance kept between this entry and the next nearer one; Position also subtracts
        /// it from the span before the even spacing is worked out.
        /// </summary>
        public float MinDepth;
    }

    public delegate void AsyncInstantiateCallback(GameObject obj);
    #endregion

    #region Private Members
    private bool _initialized = false;
    /// <summary>
    /// Both maps hold the very node stored in _infoList, so moving a node within the list leaves
    /// them valid. Keys must be unique because Dictionary.Add throws on a repeated key, which is
    /// why the public add methods call checkDuplicate first.
    /// </summary>
    private Dictionary<string, LinkedListNode<StackInfo>> _tagToInfo =
                    new Dictionary<string, LinkedListNode<StackInfo>>();
    private Dictionary<GameObject, LinkedListNode<StackInfo>> _objectToInfo =
                    new Dictionary<GameObject, LinkedListNode<StackInfo>>();
    /// <summary>
    /// Order is depth order: First is the farthest entry (placed nearest StackFar) and Last is the
    /// nearest, which is what counts as the top of the stack.
    /// </summary>
    private LinkedList<StackInfo> _infoList = new LinkedList<StackInfo>();
    /// <summary>
    /// Prefabs loaded through Resources, keyed by name; preloaded prefabs are not stored here.
    /// </summary>
    private Dictionary<string, GameObject> _prefabMap = new Dictionary<string, GameObject>();
    #endregion

    #region Public Members
    /// <summary>
    /// Registered in array order with AddLast, so later elements end up nearer the camera. Tags and
    /// objects here must be unique, since registration skips checkDuplicate.
    /// </summary>
    public StackInfo[] StaticStackInfo; // static info list, will be init on awake

    /// <summary>
    /// Distances along the camera's local z axis; ensureInitialized pulls them inside the camera's
    /// clip planes, e.g. StackNear 0.1 with a near clip plane of 0.3 becomes 0.3.
    /// </summary>
    public float StackNear;
    public float StackFar;

    /// <summary>
    /// Position gives this transform the farthest slot, one gap in front of StackFar and behind
    /// every stack entry.
    /// </summary>
    public Transform PriorityLayer; // always at depth between near and far
    #endregion

    #region private methods

    /// <summary>
    /// Returns without setting _initialized while the UI camera is unavailable, so each later call
    /// retries until the camera exists.
    /// </summary>
    private void ensureInitialized()
    {
        if (_initialized) return;

        if (UIManager.instance == null ||
            UIManager.instance.uiCameras.Length == 0 ||
            UIManager.instance.uiCameras[0].camera == null)
        {
            return; // too early
        }

        // init the static stack info
        foreach (StackInfo info in StaticStackInfo)
        {
            // An entry with no object but a prefab name is instantiated under this manager; if
            // that yields nothing, the entry is skipped.
            if (!info.Obj && info.PrefabName.Length > 0)
            {
                info.Obj = InstantiateWithCachedPrefab(info.PrefabName);
            }
            if (!info.Obj) continue;

            this.addNearestImpl(info.Tag, info.Obj, info.MinDepth);
        }

        // restrict the stack far and near,
        // to be inside the camera near and far clip plane
        var cam = UIManager.instance.uiCameras[0].camera;
        if (this.StackNear < cam.nearClipPlane)
        {
            this.StackNear = cam.nearClipPlane;
        }
        if (this.StackFar > cam.farClipPlane)
        {
            this.StackFar = cam.farClipPlane;
        }

        // Set only after the camera check passes, so static entries are registered once.
        _initialized = true;
    }

    #endregion
    
    #region MonoBehaviour messages

    /// <summary>
    /// Awake, Start and OnEnable all attempt setup because the UIManager camera may not exist at
    /// the earlier callbacks; the first one that finds it does the work.
    /// </summary>
    void Awake()
    {
        this.ensureInitialized();
        this.Position();
    }

    void Start()
    {
        this.ensureInitialized();
        this.Position();
    }

    void OnEnable()
    {
        this.ensureInitialized();
        this.Position();
    }

    void OnDestroy()
    {
        _prefabMap.Clear();
    }
    #endregion

    #region public methods

    /// <summary>
    /// Not cached: each access searches the first UI camera's hierarchy and returns null when no
    /// manager sits under it.
    /// </summary>
    public static UIStackManager Instance
    {
        get
        {
            EZCameraSettings cam = UIManager.instance.uiCameras[0];
            UIStackManager uiStackMgr = cam.camera.transform.GetComponentInChildren<UIStackManager>();
            return uiStackMgr;
        }
    }

    /// <summary>
    /// Silently ignored when either the tag or the object is already in the stack.
    /// </summary>
    public void AddNearest(string tag, GameObject obj, float minDepth = 0f)
    {
        if (this.checkDuplicate(tag, obj)) return;

        this.addNearestImpl(tag, obj, minDepth);
    }

    public void AddFarthest(string tag, GameObject obj, float minDepth = 0f)
    {
        if (this.checkDuplicate(tag, obj)) return;

        this.addFarthestImpl(tag, obj, minDepth);
    }

    /// <summary>
    /// Puts the new entry directly farther than the anchor entry; if the anchor tag is unknown,
    /// nothing is added.
    /// </summary>
    public void InsertFarther(string before, string tag, GameObject obj, float minDepth = 0f)
    {
        if (this.checkDuplicate(tag, obj)) return;

        LinkedListNode<StackInfo> beforeNode;
        if (!_tagToInfo.TryGetValue(before, out beforeNode))
        {
            return;
        }

        this.addFartherImpl(beforeNode, tag, obj, minDepth);
    }

    public void InsertFarther(GameObject before, string tag, GameObject obj, float minDepth = 0f)
    {
        if (this.checkDuplicate(tag, obj)) return;

        LinkedListNode<StackInfo> beforeNode;
        if (!_objectToInfo.TryGetValue(before, out beforeNode))
        {
            return;
        }

        this.addFartherImpl(beforeNode, tag, obj, minDepth);
    }

    /// <summary>
    /// Puts the new entry directly nearer than the anchor entry; if the anchor is unknown, nothing
    /// is added.
    /// </summary>
    public void InsertNearer(string after, string tag, GameObject obj, float minDepth = 0f)
    {
        if (this.checkDuplicate(tag, obj)) return;

        LinkedListNode<StackInfo> afterNode;
        if (!_tagToInfo.TryGetValue(after, out afterNode))
        {
            return;
        }

        this.addNearImpl(afterNode, tag, obj, minDepth);
    }

    public void InsertNearer(GameObject after, string tag, GameObject obj, float minDepth = 0f)
    {
        if (this.checkDuplicate(tag, obj)) return;

        LinkedListNode<StackInfo> afterNode;
        if (!_objectToInfo.TryGetValue(after, out afterNode))
        {
            return;
        }

        this.addNearImpl(afterNode, tag, obj, minDepth);
    }

    public GameObject ObjectByTag(string tag)
    {
        LinkedListNode<StackInfo> node;
        if (_tagToInfo.TryGetValue(tag, out node))
        {
            return node.Value.Obj;
        }
        return null;
    }

    /// <summary>
    /// Removes the entry from the list and both maps but leaves the GameObject alone. It does not
    /// set _invalid, so other entries keep their z until something else marks the stack dirty or
    /// Position is forced.
    /// </summary>
    public bool RemoveByTag(string tag)
    {
        LinkedListNode<StackInfo> node;
        if (_tagToInfo.TryGetValue(tag, out node))
        {
            _tagToInfo.Remove(node.Value.Tag);
            _objectToInfo.Remove(node.Value.Obj);
            _infoList.Remove(node);
            return true;
        }
        return false;
    }

    public bool RemoveByObject(GameObject obj)
    {
        LinkedListNode<StackInfo> node;
        if (_objectToInfo.TryGetValue(obj, out node))
        {
            _tagToInfo.Remove(node.Value.Tag);
            _objectToInfo.Remove(node.Value.Obj);
            _infoList.Remove(node);
            return true;
        }
        return false;
    }

    public bool Contains(GameObject obj)
    {
        return _objectToInfo.ContainsKey(obj);
    }

    public bool Contains(string tag)
    {
        return _tagToInfo.ContainsKey(tag);
    }

    /// <summary>
    /// Compares against the nearest entry only; false on an empty stack.
    /// </summary>
    public bool IsNearest(string tag)
    {
        var last = _infoList.Last;
        return last != null ? last.Value.Tag.Equals(tag) : false;
    }

    public bool IsNearest(GameObject obj)
    {
        var last = _infoList.Last;
        return last != null ? last.Value.Obj.Equals(obj) : false;
    }

    public GameObject GetNearest()
    {
        var last = _infoList.Last;
        return last != null ? last.Value.Obj : null;
    }

    /// <summary>
    /// Moves the existing node to the tail rather than making a new one, so both dictionaries still
    /// point at it.
    /// </summary>
    public bool MakeNearest(GameObject obj)
    {
        LinkedListNode<StackInfo> node;
        if (_objectToInfo.TryGetValue(obj, out node))
        {
            _infoList.Remove(node);
            _infoList.AddLast(node);
            _invalid = true;
            return true;
        }
        return false;
    }

    public bool MakeNearest(string tag)
    {
        LinkedListNode<StackInfo> node;
        if (_tagToInfo.TryGetValue(tag, out node))
        {
            _infoList.Remove(node);
            _infoList.AddLast(node);
            _invalid = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Moves the object's entry to sit directly nearer than the other entry; if either lookup
    /// fails, nothing changes.
    /// </summary>
    public void MakeNearer(string objTag, string afterTag)
    {
        LinkedListNode<StackInfo> objNode;
        if (!_tagToInfo.TryGetValue(objTag, out objNode)) return;

        LinkedListNode<StackInfo> afterNode;
        if (!_tagToInfo.TryGetValue(afterTag, out afterNode)) return;

        _infoList.Remove(objNode);
        _infoList.AddAfter(afterNode, objNode);
        _invalid = true;
    }

    public void MakeNearer(GameObject obj, string nearTag)
    {
        LinkedListNode<StackInfo> objNode;
        if (!_objectToInfo.TryGetValue(obj, out objNode)) return;

        LinkedListNode<StackInfo> afterNode;
        if (!_tagToInfo.TryGetValue(nearTag, out afterNode)) return;

        _infoList.Remove(objNode);
        _infoList.AddAfter(afterNode, objNode);
        _invalid = true;
    }

    public void MakeNearer(string objTag, GameObject nearObj)
    {
        LinkedListNode<StackInfo> objNode;
        if (!_tagToInfo.TryGetValue(objTag, out objNode)) return;

        LinkedListNode<StackInfo> afterNode;
        if (!_objectToInfo.TryGetValue(nearObj, out afterNode)) return;

        _infoList.Remove(objNode);
        _infoList.AddAfter(afterNode, objNode);
        _invalid = true;
    }

    public void MakeNearer(GameObject obj, GameObject nearObj)
    {
        LinkedListNode<StackInfo> objNode;
        if (!_objectToInfo.TryGetValue(obj, out objNode)) return;

        LinkedListNode<StackInfo> afterNode;
        if (!_objectToInfo.TryGetValue(nearObj, out afterNode)) return;

        _infoList.Remove(objNode);
        _infoList.AddAfter(afterNode, objNode);
        _invalid = true;
    }

    /// <summary>
    /// Moves the object's entry to sit directly farther than the other entry; if either lookup
    /// fails, nothing changes.
    /// </summary>
    public void MakeFarther(string objTag, string farTag)
    {
        LinkedListNode<StackInfo> objNode;
        if (!_tagToInfo.TryGetValue(objTag, out objNode)) return;

        LinkedListNode<StackInfo> beforeNode;
        if (!_tagToInfo.TryGetValue(farTag, out beforeNode)) return;

        _infoList.Remove(objNode);
        _infoList.AddBefore(beforeNode, objNode);
        _invalid = true;
    }

    public void MakeFarther(GameObject obj, string farTag)
    {
        LinkedListNode<StackInfo> objNode;
        if (!_objectToInfo.TryGetValue(obj, out objNode)) return;

        LinkedListNode<StackInfo> beforeNode;
        if (!_tagToInfo.TryGetValue(farTag, out beforeNode)) return;

        _infoList.Remove(objNode);
        _infoList.AddBefore(beforeNode, objNode);
        _invalid = true;
    }

    public void MakeFarther(string objTag, GameObject farObj)
    {
        LinkedListNode<StackInfo> objNode;
        if (!_tagToInfo.TryGetValue(objTag, out objNode)) return;

        LinkedListNode<StackInfo> beforeNode;
        if (!_objectToInfo.TryGetValue(farObj, out beforeNode)) return;

        _infoList.Remove(objNode);
        _infoList.AddBefore(beforeNode, objNode);
        _invalid = true;
    }

    public void MakeFarther(GameObject obj, GameObject farObj)
    {
        LinkedListNode<StackInfo> objNode;
        if (!_objectToInfo.TryGetValue(obj, out objNode)) return;

        LinkedListNode<StackInfo> beforeNode;
        if (!_objectToInfo.TryGetValue(farObj, out beforeNode)) return;

        _infoList.Remove(objNode);
        _infoList.AddBefore(beforeNode, objNode);
        _invalid = true;
    }

    /// <summary>
    /// Moves the entry to the head of the list, the slot closest to StackFar after the priority
    /// layer.
    /// </summary>
    public bool MakeFarthest(GameObject obj)
    {
        LinkedListNode<StackInfo> node;
        if (_objectToInfo.TryGetValue(obj, out node))
        {
            _infoList.Remove(node);
            _infoList.AddFirst(node);
            _invalid = true;
            return true;
        }
        return false;
    }

    public bool MakeFarthest(string tag)
    {
        LinkedListNode<StackInfo> node;
        if (_tagToInfo.TryGetValue(tag, out node))
        {
            _infoList.Remove(node);
            _infoList.AddFirst(node);
            _invalid = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Splits the span between StackFar and StackNear, less all MinDepth gaps, into Count+2 equal
    /// steps and walks from far to near. Example: Near 1, Far 11, three entries with MinDepth 0 and
    /// a priority layer gives step 10/5 = 2; the layer goes to 9 and the entries to 7, 5 and 3.
    /// </summary>
    public void Position(bool force=false)
    {
        if (UIManager.instance == null)
        {
            return; // too early
        }

        if (UIManager.instance.uiCameras.Length == 0 ||
            UIManager.instance.uiCameras[0].camera == null)
        {
            return; // too early
        }

        this.ensureInitialized();

        // Skips the work unless something changed since the last pass or the caller forces it.
        if (!_invalid && !force) return;

        var camTrans = UIManager.instance.uiCameras[0].camera.transform;
        float current = StackFar - StackNear;
        float depth = StackFar;

        foreach (var info in _infoList)
        {
            current -= info.MinDepth;
        }

        // When the MinDepth gaps fill the whole span, nothing moves and _invalid stays set, so the
        // next call tries again.
        if (current <= 0f) {
            return;
        }

        // The two extra steps keep a free gap at each end. With entries A (MinDepth 1) and B (0),
        // Near 1 and Far 11: (10-1)/4 = 2.25, so A goes to 8.75 and B to 8.75-3.25 = 5.5.
        current /= _infoList.Count + 2;
        depth -= current;
        var camWorldToLocal = camTrans.worldToLocalMatrix;
        var camLocalToWorld = camTrans.localToWorldMatrix;

        // Starts at the head, so the farthest entry gets the largest z.
        LinkedListNode<StackInfo> node = _infoList.First;

        // position the priority layer if exists
        if (PriorityLayer != null)
        {
            positionImpl(PriorityLayer, camWorldToLocal, camLocalToWorld, depth);
            depth -= current;
        }

        while (node != null)
        {
            // Next is captured first because the current node may be unlinked below.
            var nextNode = node.Next;
            var info = node.Value;

            // A destroyed GameObject compares equal to null under Unity's overloaded operator, so
            // its entry is purged. The object-cast test checks the real reference so the stale key
            // can still be removed from the object map.
            if (!info.Obj)
            {
                _infoList.Remove(node);
                _tagToInfo.Remove(info.Tag);
                if ((object)info.Obj != null) _objectToInfo.Remove(info.Obj);
            }
            else
            {
                positionImpl(info.Obj.transform, camWorldToLocal, camLocalToWorld, depth);
            }
            // A purged entry still uses up its step here, so the remaining entries keep the same
            // spacing on this pass.
            depth -= current + info.MinDepth;
            node = nextNode;
        }

        _invalid = false;
    }

    /// <summary>
    /// Lookup order is preloader, then _prefabMap, then a blocking Resources.Load. Only successful
    /// loads are cached, and the result is null when no prefab is found.
    /// </summary>
    public GameObject InstantiateWithCachedPrefab(string name, Transform parent = null)
    {
        // Try to find a preloaded prefab first
        GameObject prefab = PrefabPreloader.GetPreloadedPrefab(name);

        // falls back to cache if not found
        if (!prefab && !_prefabMap.TryGetValue(name, out prefab))
        {
            prefab = Resources.Load(name) as GameObject;
            if (prefab) _prefabMap.Add(name, prefab);
        }

        if (!prefab)
        {
            return null;
        }

        return instantiateImpl(prefab, parent);
    }

    /// <summary>
    /// With a preloaded or cached prefab, cb runs before this method returns. Otherwise loading
    /// runs as a coroutine on this component, and cb is never called if the asset does not load as
    /// a GameObject.
    /// </summary>
    public void InstantiateWithCachedPrefabAsync(
                string name,
                AsyncInstantiateCallback cb,
                bool withSpinner = false,
                Transform parent = null)
    {
        // Try to find a preloaded prefab first
        GameObject prefab = PrefabPreloader.GetPreloadedPrefab(name);

		if (prefab)
		{
			cb(instantiateImpl(prefab, parent));
			return;
		}
        
        // falls back to cache if not found
        if (_prefabMap.TryGetValue(name, out prefab))
        {
            cb(instantiateImpl(prefab, parent));
        }
        else
        {
			StartCoroutine(asyncInstantiate(name, cb, withSpinner, parent));
        }
    }

    /// <summary>
    /// Does the same as the async variant but as an enumerator for the caller to run. The inner
    /// loader is stepped by hand so its ResourceRequest yields reach the caller's coroutine.
    /// </summary>
    public IEnumerator ProcessInstantiateWithCachedPrefab(
                    string name,
                    AsyncInstantiateCallback cb,
                    bool withSpinner = false,
                    Transform parent = null)
    {
        // Try to find a preloaded prefab first
        GameObject prefab = PrefabPreloader.GetPreloadedPrefab(name);

        if (prefab)
        {
            cb(instantiateImpl(prefab, parent));
            yield break;
        }

        // falls back to cache if not found
        if (_prefabMap.TryGetValue(name, out prefab))
        {
            cb(instantiateImpl(prefab, parent));
            yield break;
        }
        
        var e = asyncInstantiate(name, cb, withSpinner, parent);
        while (e.MoveNext())
        {
            yield return e.Current;
        }
    }

    /// <summary>
    /// Read by the next Update that finds a non-empty stack, which then handles it as if Escape
    /// were pressed.
    /// </summary>
    public void TriggerBack()
    {
        _triggerBack = true;
    }

    public void ResetTriggerBack()
    {
        _triggerBack = false;
    }

    public bool IsTriggerBack()
    {
        return _triggerBack;
    }

    /// <summary>
    /// Returns the handler on the nearest entry, or null when the stack is empty or that object has
    /// no UIStackContent.
    /// </summary>
    public UIStackContent TopContent()
    {
        var last = _infoList.Last;
        return last != null && last.Value != null ? last.Value.Obj.GetComponent<UIStackContent>() : null;
    }
    #endregion

    /// <summary>
    /// True if either key is taken, so one call guards both dictionaries before an Add.
    /// </summary>
    private bool checkDuplicate(string tag, GameObject obj)
    {
        return _tagToInfo.ContainsKey(tag) || _objectToInfo.ContainsKey(obj);
    }

    /// <summary>
    /// Does no duplicate check; callers must have ruled out repeated tags and objects first.
    /// </summary>
    private void addNearestImpl(string tag, GameObject obj, float minDepth = 0f)
    {
        var info = new StackInfo();
        info.Tag = tag;
        info.Obj = obj;
        info.MinDepth = minDepth;

        var node = _infoList.AddLast(info);
        _tagToInfo.Add(info.Tag, node);
        _objectToInfo.Add(info.Obj, node);
        _invalid = true;
    }

    private void addFarthestImpl(string tag, GameObject obj, float minDepth = 0f)
    {
        var info = new StackInfo();
        info.Tag = tag;
        info.Obj = obj;
        info.MinDepth = minDepth;

        var node = _infoList.AddFirst(info);
        _tagToInfo.Add(info.Tag, node);
        _objectToInfo.Add(info.Obj, node);
        _invalid = true;
    }

    private void addNearImpl(LinkedListNode<StackInfo> after,
                string tag, GameObject obj, float minDepth)
    {
        var info = new StackInfo();
        info.Tag = tag;
        info.Obj = obj;
        info.MinDepth = minDepth;

        var node = _infoList.AddAfter(after, info);
        _tagToInfo.Add(info.Tag, node);
        _objectToInfo.Add(info.Obj, node);
        _invalid = true;
    }

    private void addFartherImpl(LinkedListNode<StackInfo> before,
                string tag, GameObject obj, float minDepth)
    {
        var info = new StackInfo();
        info.Tag = tag;
        info.Obj = obj;
        info.MinDepth = minDepth;

        var node = _infoList.AddBefore(before, info);
        _tagToInfo.Add(info.Tag, node);
        _objectToInfo.Add(info.Obj, node);
        _invalid = true;
    }

    /// <summary>
    /// A back request is either a triggered flag or Escape while UIManager input is unblocked. With
    /// an empty stack nothing happens and a triggered flag stays set.
    /// </summary>
    void Update()
    {
        // Close when the back button is pressed
        bool escape_pressed = Input.GetKeyDown(KeyCode.Escape);
        if (_triggerBack || (!UIManager.instance.blockInput && escape_pressed))
        {
            if (_infoList.Count > 0)
            {
                _triggerBack = false;

                // the tutorial skip confirm thingy has highest priority
                if (escape_pressed && TutorialManager.Instance.IsRunning())
                {
                    TutorialManager.Instance.ToggleSkipPopUp();
                    return;
                }
                
                // Ignore this request if a loading stuff page is currently active.
                if (null != TorchLoadingManager.Instance.GetCurrLoadingPage())
                    return;

                // Loop through the stack and try to find an object to tell to close
                var node = _infoList.Last;
                // Walks from nearest to farthest, skipping missing, inactive or handlerless
                // entries, and stops at the first handler that returns true; the entry itself is
                // not removed here.
                do
                {
                    if (node.Value.Obj != null && node.Value.Obj.activeSelf)
                    {
                        // look for the escape handler
                        var handler = node.Value.Obj.GetComponent<UIStackContent>();
                        if (handler != null && handler.OnUIStackManagerBack())
                        {
                            break;
                        }
                    }

                    node = node.Previous;
                } while (node != null);
            }
        }
    }

    /// <summary>
    /// Converts the local position into camera space, sets its z to the target depth, maps it back
    /// into parent space and keeps only the new z. t must have a parent.
    /// </summary>
    private static void positionImpl(Transform t, Matrix4x4 camWorldToLocal,
                    Matrix4x4 camLocalToWorld, float z)
    {
        Vector3 pos = t.localPosition;
        Vector3 camPos = camWorldToLocal.MultiplyPoint3x4(
                    t.parent.localToWorldMatrix.MultiplyPoint3x4(pos));
        camPos.z = z;
        pos.z = t.parent.worldToLocalMatrix.MultiplyPoint3x4(
                    camLocalToWorld.MultiplyPoint3x4(camPos)).z;
        t.localPosition = pos;
    }

    /// <summary>
    /// Uses this manager as the parent when none is given, then copies the prefab's local position
    /// and rotation onto the new instance.
    /// </summary>
    private GameObject instantiateImpl(GameObject prefab, Transform parent)
    {
        if (prefab != null)
        {
            var obj = UnityEngine.Object.Instantiate(prefab) as GameObject;
            if (obj != null)
            {
                obj.transform.parent = (parent == null ? this.transform : parent);
                obj.transform.localPosition = prefab.transform.localPosition;
                obj.transform.localRotation = prefab.transform.localRotation;
                return obj;
            }
        }
        return null;
    }

    /// <summary>
    /// Shows the spinner only if it was off and hides it only in that case, so a spinner started
    /// elsewhere is left running.
    /// </summary>
    private IEnumerator asyncInstantiate(string name,
                    AsyncInstantiateCallback cb,
                    bool withSpinner,
                    Transform parent)
    {
        ResourceRequest request = Resources.LoadAsync(name);

        if (withSpinner)
        {
            TorchSpinner spinner = TorchSpinner.Instance;
            bool wasSpinning = spinner.IsSpinnerOn();

            if (!wasSpinning)
            {
                spinner.ShowSpinner(true);
            }

            yield return request;

            if (!wasSpinning)
            {
                spinner.ShowSpinner(false);
            }
        }
        else
        {
            yield return request;
        }

        var prefab = request.asset as GameObject;
        if (prefab == null) yield break;

        // Loads of the same name can overlap; only the first result to finish is cached, avoiding
        // Add's duplicate-key exception.
        if (!_prefabMap.ContainsKey(name)) {
            _prefabMap.Add(name, prefab);
        }

        cb(instantiateImpl(prefab, parent));
    }

    // dialog must fit in between near and far
    // larger dialog depth is larger
    private bool _invalid = true;
    /// <summary>
    /// Set by TriggerBack, cleared by ResetTriggerBack or by Update when it handles a request on a
    /// non-empty stack.
    /// </summary>
    private bool _triggerBack = false;
}
