using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using PridaRix;

/// <summary>
/// Fetches the asset bundles that the CDN's list names (JDGameData.CDNUrl + "assetlist.txt", one
/// bundle a line: "file version size asset asset ..."), keeps them in the device's data folder
/// under their version, and hands out what they hold: table data, prefabs, materials, scenes.
/// A bundle is loaded when one of its assets is asked for and stays loaded until it is unloaded.
/// </summary>
public class AssetBundleManager : MonoBehaviour
{
    public const string ASSET_LIST_FILE = "assetlist.txt";

    public class AssetBundleRef
    {
        public string name;
        public int version;
        public int size;
        public string[] assets;
        public AssetBundle assetBundle;
    }

    public class ObjectBundle
    {
        public AssetBundleRef abr;
        public GameObject prefab;
    }

    static AssetBundleManager _instance = null;
    public static AssetBundleManager Instance
    {
        get
        {
            if (null == _instance)
            {
                _instance = FindObjectOfType(typeof(AssetBundleManager)) as AssetBundleManager;
                if (null == _instance)
                {
                    GameObject go = new GameObject("AssetBundleManager");
                    _instance = go.AddComponent<AssetBundleManager>();
                    DontDestroyOnLoad(go);
                }
            }
            return _instance;
        }
    }

    List<AssetBundleRef> _bundles = new List<AssetBundleRef>();
    Dictionary<string, AssetBundleRef> _assetMap = new Dictionary<string, AssetBundleRef>();
    List<AssetBundleRef> _needDownload = new List<AssetBundleRef>();
    int _downloadedCount = 0;
    string _error = null;

    void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public string GetErrorString()
    {
        return _error;
    }

    #region Download

    /// <summary>
    /// Reads the CDN's bundle list and counts the bundles not yet kept at their listed version.
    /// </summary>
    public IEnumerator downloadAssetListFile()
    {
        _error = null;
        using (WWW www = new WWW(JDGameData.CDNUrl + ASSET_LIST_FILE))
        {
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                _error = www.error;
                yield break;
            }
            setAssetList(www.text);
        }
    }

    void setAssetList(string text)
    {
        Clear();
        foreach (string rawLine in text.Split('\n'))
        {
            string line = rawLine.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                continue;

            string[] fields = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            AssetBundleRef abr = new AssetBundleRef();
            abr.name = fields[0];
            abr.version = int.Parse(fields[1]);
            abr.size = int.Parse(fields[2]);
            abr.assets = new string[fields.Length - 3];
            Array.Copy(fields, 3, abr.assets, 0, abr.assets.Length);

            _bundles.Add(abr);
            foreach (string asset in abr.assets)
                _assetMap[asset] = abr;
            if (!isCached(abr))
                _needDownload.Add(abr);
        }
    }

    public int getNeedDownloadAssetCount()
    {
        return _needDownload.Count;
    }

    public float getNeedDownloadAssetSizeKb()
    {
        float size = 0;
        foreach (AssetBundleRef abr in _needDownload)
            size += abr.size / 1024.0f;
        return size;
    }

    public int getDownloadedAssetCount()
    {
        return _downloadedCount;
    }

    /// <summary>
    /// Downloads the bundles still missing, reporting each one's progress, then loads every
    /// listed bundle. A failed download stops with GetErrorString set; a retry skips what is kept.
    /// </summary>
    public IEnumerator downloadAllAssets(Action<float> onProgress)
    {
        _error = null;
        foreach (AssetBundleRef abr in _needDownload)
        {
            if (isCached(abr))
                continue;

            using (WWW www = new WWW(JDGameData.CDNUrl + abr.name))
            {
                yield return www;
                if (!string.IsNullOrEmpty(www.error))
                {
                    _error = www.error;
                    yield break;
                }
                Directory.CreateDirectory(cacheFolder());
                File.WriteAllBytes(cachePath(abr), www.bytes);
            }
            CustomPlayerPrefs.SetInt(versionKey(abr), abr.version);
            CustomPlayerPrefs.Flush();
            _downloadedCount++;
            onProgress(0.0f);
        }

        foreach (AssetBundleRef abr in _bundles)
            loadBundle(abr);
        onProgress(1.0f);
    }

    static string cacheFolder()
    {
        return Path.Combine(Application.persistentDataPath, "AssetBundles");
    }

    static string cachePath(AssetBundleRef abr)
    {
        return Path.Combine(cacheFolder(), abr.name);
    }

    static string versionKey(AssetBundleRef abr)
    {
        return "assetbundle_ver_" + abr.name;
    }

    static bool isCached(AssetBundleRef abr)
    {
        return File.Exists(cachePath(abr)) && CustomPlayerPrefs.GetInt(versionKey(abr), -1) == abr.version;
    }

    #endregion

    #region Bundles

    AssetBundleRef findBundle(string assetName)
    {
        AssetBundleRef abr = null;
        _assetMap.TryGetValue(assetName, out abr);
        return abr;
    }

    AssetBundle loadBundle(AssetBundleRef abr)
    {
        if (null == abr.assetBundle && isCached(abr))
            abr.assetBundle = AssetBundle.LoadFromFile(cachePath(abr));
        return abr.assetBundle;
    }

    static void unloadBundle(AssetBundleRef abr)
    {
        if (null != abr && null != abr.assetBundle)
        {
            abr.assetBundle.Unload(false);
            abr.assetBundle = null;
        }
    }

    UnityEngine.Object loadAsset(string assetName, Type type)
    {
        AssetBundleRef abr = findBundle(assetName);
        if (null == abr || null == loadBundle(abr))
            return null;
        return abr.assetBundle.LoadAsset(assetName, type);
    }

    public IEnumerator processLoadAssetBundleByAssetName(string assetName)
    {
        AssetBundleRef abr = findBundle(assetName);
        if (null != abr)
            loadBundle(abr);
        yield break;
    }

    public void unloadAssetBundleByAssetName(string assetName)
    {
        unloadBundle(findBundle(assetName));
    }

    public IEnumerator processLoadScene(string sceneName)
    {
        return processLoadAssetBundleByAssetName(sceneName);
    }

    public void unloadScene(string sceneName)
    {
        unloadAssetBundleByAssetName(sceneName);
    }

    /// <summary>
    /// Unloads every bundle and forgets the list; the next downloadAssetListFile reads it again.
    /// </summary>
    public void Clear()
    {
        foreach (AssetBundleRef abr in _bundles)
            unloadBundle(abr);
        _bundles.Clear();
        _assetMap.Clear();
        _needDownload.Clear();
        _downloadedCount = 0;
        _error = null;
    }

    #endregion

    #region Assets

    /// <summary>
    /// The bytes of a table asset, or null when no listed bundle holds it.
    /// </summary>
    public MemoryStream getGameData(string name)
    {
        TextAsset asset = loadAsset(name, typeof(TextAsset)) as TextAsset;
        if (null == asset)
            return null;
        return new MemoryStream(asset.bytes);
    }

    public GameObject getGameObject(string name)
    {
        return loadAsset(name, typeof(GameObject)) as GameObject;
    }

    public AssetBundleRequest getGameObjectAsync(string name, Type type = null)
    {
        AssetBundleRef abr = findBundle(name);
        if (null == abr || null == loadBundle(abr))
            return null;
        return abr.assetBundle.LoadAssetAsync(name, type ?? typeof(GameObject));
    }

    public Material getMaterial(string name)
    {
        return loadAsset(name, typeof(Material)) as Material;
    }

    /// <summary>
    /// Loads the prefab of a mob, named after its race without the "e_" prefix, and hands back
    /// the bundle it came from so that the caller can unload it once its pool is built.
    /// </summary>
    public IEnumerator processGetMobPrefab(TorchRaceContext.eRaceID mobRace, ObjectBundle objBundle, bool isAsync)
    {
        string prefabName = mobRace.ToString().Substring(2);
        objBundle.abr = findBundle(prefabName);
        if (null == objBundle.abr || null == loadBundle(objBundle.abr))
            yield break;

        if (isAsync)
        {
            AssetBundleRequest request = objBundle.abr.assetBundle.LoadAssetAsync(prefabName, typeof(GameObject));
            yield return request;
            objBundle.prefab = request.asset as GameObject;
        }
        else
        {
            objBundle.prefab = objBundle.abr.assetBundle.LoadAsset(prefabName, typeof(GameObject)) as GameObject;
        }
    }

    /// <summary>
    /// Loads the icon bundles: "icon_common" and the one of the class ("icon_Warrior", ...).
    /// </summary>
    public IEnumerator LoadIconAssets(TorchRaceContext.eRaceID race)
    {
        string common = "icon_common";
        string perClass = "icon_" + race.ToString().Substring(2);
        foreach (AssetBundleRef abr in _bundles)
        {
            string name = Path.GetFileNameWithoutExtension(abr.name);
            if (name == common || name == perClass)
                loadBundle(abr);
        }
        yield break;
    }

    public void UnloadAllIconAssets()
    {
        unloadBundlesStartingWith("icon_");
    }

    public IEnumerator LoadLoadingAsset()
    {
        foreach (AssetBundleRef abr in _bundles)
        {
            if (abr.name.StartsWith("loading"))
                loadBundle(abr);
        }
        yield break;
    }

    public void UnloadLoadingAsset()
    {
        unloadBundlesStartingWith("loading");
    }

    void unloadBundlesStartingWith(string prefix)
    {
        foreach (AssetBundleRef abr in _bundles)
        {
            if (abr.name.StartsWith(prefix))
                unloadBundle(abr);
        }
    }

    #endregion
}
