// Stand-in for the Unity engine (a host these machines lack; see README): assets and storage.
// Resources from the Resources folder (text assets, prefabs.txt), asset bundles as zip archives,
// WWW as a real HTTP GET sent to $GAME_HTTP_BASE, PlayerPrefs kept in a file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] data = new byte[0];
        public TextAsset() { }
        internal TextAsset(string name, byte[] data) { this.name = name; this.data = data; }
        public byte[] bytes { get { return data; } }
        public string text
        {
            get
            {
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }
        public override string ToString() { return text; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static Dictionary<string, string> prefabs;
        static string prefabsFrom;
        static readonly string[] textExtensions = { ".txt", ".xml", ".bytes", ".json", ".csv", ".html", ".htm", ".yaml" };

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type type)
        {
            string key = path + "|" + type.FullName;
            Object o;
            if (loaded.TryGetValue(key, out o) && o) return o;
            o = Find(path, type);
            if (o != null) loaded[key] = o;
            return o;
        }
        /// <summary>
        /// Loads at once and is done on return, where Unity's ResourceRequest finishes over later
        /// frames.
        /// </summary>
        public static ResourceRequest LoadAsync(string path) { return new ResourceRequest { asset = Load(path), isDone = true }; }
        /// <summary>
        /// Frees nothing in this stub, where Unity unloads assets nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
        internal static void Clear() { loaded.Clear(); prefabs = null; }

        static Object Find(string path, Type type)
        {
            if (type.IsAssignableFrom(typeof(TextAsset)))
                foreach (string ext in textExtensions)
                {
                    string file = Path.Combine(Engine.ResourcesPath, path + ext);
                    if (File.Exists(file)) return new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file));
                }
            if (type.IsAssignableFrom(typeof(GameObject)))
            {
                string line;
                if (Prefabs().TryGetValue(path, out line)) return Prefab(line);
            }
            // For an engine type Blank accepts, this gives a new empty object even when no file
            // exists, where Unity's Resources.Load returns null for a missing asset.
            return Blank(type, Path.GetFileName(path));
        }

        // A blank placeholder where Unity would give an asset of that engine type (materials, clips, textures).
        internal static Object Blank(Type type, string name)
        {
            if (type.IsAbstract || type == typeof(Object) || type == typeof(GameObject) || type == typeof(TextAsset)
                || typeof(Component).IsAssignableFrom(type) || type.Assembly != typeof(Object).Assembly
                || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            var o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }

        // prefabs.txt: one line a prefab, "Name: Component, Component" (the name may hold the Resources path;
        // "Name@8" puts the object on layer 8).
        static Dictionary<string, string> Prefabs()
        {
            if (prefabs != null && prefabsFrom == Engine.ResourcesPath) return prefabs;
            prefabs = new Dictionary<string, string>();
            prefabsFrom = Engine.ResourcesPath;
            string file = Path.Combine(Engine.ResourcesPath, "prefabs.txt");
            if (File.Exists(file))
                foreach (string l in File.ReadAllLines(file))
                {
                    int colon = l.IndexOf(':');
                    if (colon > 0 && !l.TrimStart().StartsWith("#")) prefabs[l.Substring(0, colon).Split('@')[0].Trim()] = l;
                }
            return prefabs;
        }

        /// <summary>Builds the prefab asset a "Name: Component, Component" line describes (or, for a scene being
        /// loaded, the scene object).</summary>
        internal static GameObject Prefab(string line, bool inScene = false)
        {
            int colon = line.IndexOf(':'), layer;
            string[] head = line.Substring(0, colon).Split('@');
            string name = head[0].Trim();
            Engine.buildingAsset += inScene ? 0 : 1;
            Engine.authoring++;
            try
            {
                var go = new GameObject(name.Substring(name.LastIndexOf('/') + 1));
                if (inScene) Engine.ToScene(go);
                if (head.Length > 1 && int.TryParse(head[1].Trim(), out layer)) go.layer = layer;
                if (head.Length > 2) go.tag = head[2].Trim();   // "Name@layer@tag"
                foreach (var c in Components(line.Substring(colon + 1)))
                {
                    Type t = ComponentType(c.Key);
                    if (t == null) Debug.LogWarning("prefab " + name + ": no component type " + c.Key);
                    else if (t == typeof(Transform)) continue;
                    else { Engine.fieldSettings = c.Value; go.AddComponent(t); }
                }
                Engine.fieldSettings = null;
                return go;
            }
            finally { Engine.buildingAsset -= inScene ? 0 : 1; Engine.authoring--; }
        }

        // "Component(path=value, path=value), Component": each type with what the line sets in its fields.
        internal static List<KeyValuePair<string, Dictionary<string, string>>> Components(string spec)
        {
            var result = new List<KeyValuePair<string, Dictionary<string, string>>>();
            int depth = 0, start = 0;
            for (int i = 0; i <= spec.Length; i++)
            {
                if (i < spec.Length && spec[i] == '(') depth++;
                else if (i < spec.Length && spec[i] == ')') depth--;
                else if (i == spec.Length || (spec[i] == ',' && depth == 0))
                {
                    string part = spec.Substring(start, i - start).Trim();
                    start = i + 1;
                    if (part.Length == 0) continue;
                    int open = part.IndexOf('(');
                    var settings = new Dictionary<string, string>();
                    if (open > 0)
                        foreach (string a in part.Substring(open + 1).TrimEnd(')').Split(','))
                        {
                            int eq = a.IndexOf('=');
                            if (eq > 0) settings[a.Substring(0, eq).Trim()] = a.Substring(eq + 1).Trim();
                        }
                    result.Add(new KeyValuePair<string, Dictionary<string, string>>(open > 0 ? part.Substring(0, open).Trim() : part, settings));
                }
            }
            return result;
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        internal static Type ComponentType(string name)
        {
            Type t;
            if (types.TryGetValue(name, out t)) return t;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] all;
                try { all = a.GetTypes(); }
                catch (System.Reflection.ReflectionTypeLoadException e) { all = e.Types.Where(x => x != null).ToArray(); }
                t = all.FirstOrDefault(x => (x.FullName == name || x.Name == name) && typeof(Component).IsAssignableFrom(x) && !x.IsAbstract);
                if (t != null) break;
            }
            if (t != null) types[name] = t;
            return t;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    /// <summary>A bundle is a zip archive; each entry is one asset named as the code asks for it.</summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        // The bundles loaded and not unloaded: a scene they hold can be loaded by name.
        internal static readonly List<AssetBundle> open = new List<AssetBundle>();

        AssetBundle(byte[] zip)
        {
            open.Add(this);
            using (var archive = new ZipArchive(new MemoryStream(zip), ZipArchiveMode.Read))
                foreach (ZipArchiveEntry e in archive.Entries)
                {
                    if (e.FullName.EndsWith("/")) continue;
                    using (var s = e.Open())
                    using (var m = new MemoryStream()) { s.CopyTo(m); entries[e.FullName] = m.ToArray(); }
                }
        }
        internal static AssetBundle FromBytes(byte[] zip)
        {
            // A bundle file built by Unity is not a zip archive, so it gives null here.
            try { return new AssetBundle(zip); }
            catch (InvalidDataException) { Debug.LogError("The asset bundle can't be loaded: not a zip archive"); return null; }
        }

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            return FromBytes(File.ReadAllBytes(path));
        }
        public static AssetBundle CreateFromMemoryImmediate(byte[] binary) { return FromBytes(binary); }
        public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
        {
            // Done on return, where Unity's request completes over later frames.
            return new AssetBundleCreateRequest { assetBundle = FromBytes(binary), isDone = true };
        }

        string Entry(string name)
        {
            if (entries.ContainsKey(name)) return name;
            return entries.Keys.FirstOrDefault(k => string.Equals(Path.GetFileNameWithoutExtension(k), name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.GetFileName(k), name, StringComparison.OrdinalIgnoreCase));
        }
        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public Object LoadAsset(string name, Type type)
        {
            string entry = Entry(name);
            if (entry == null) return null;
            string key = entry + "|" + type.FullName;
            Object o;
            if (loaded.TryGetValue(key, out o) && o) return o;
            o = Make(entry, type);
            if (o != null) loaded[key] = o;
            return o;
        }
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            return new AssetBundleRequest { asset = LoadAsset(name, type), isDone = true };
        }
        public Object[] LoadAllAssets() { return LoadAllAssets(typeof(Object)); }
        public Object[] LoadAllAssets(Type type)
        {
            return entries.Keys.ToArray().Select(k => LoadAsset(k, type)).Where(o => o != null && type.IsInstanceOfType(o)).ToArray();
        }
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (Object o in loaded.Values) if (o) Engine.DestroyNow(o);
            loaded.Clear();
            entries.Clear();
            open.Remove(this);
            destroyed = true;
        }

        /// <summary>The text of a scene a loaded bundle holds (its entry "name.scene"), or null.</summary>
        internal static string Scene(string name)
        {
            AssetBundle b = open.FirstOrDefault(a => a.entries.ContainsKey(name + ".scene"));
            return b == null ? null : Encoding.UTF8.GetString(b.entries[name + ".scene"]);
        }

        Object Make(string entry, Type type)
        {
            byte[] data = entries[entry];
            string ext = Path.GetExtension(entry).ToLowerInvariant();
            bool prefab = type == typeof(GameObject) || (type == typeof(Object) && (ext == ".prefab" || (ext == "" && IsPrefabLine(data))));
            if (prefab) return Resources.Prefab(Encoding.UTF8.GetString(data).Trim());
            if (type.IsAssignableFrom(typeof(TextAsset))) return new TextAsset(Path.GetFileNameWithoutExtension(entry), data);
            return Resources.Blank(type, Path.GetFileNameWithoutExtension(entry));
        }

        static bool IsPrefabLine(byte[] data)
        {
            if (data.Length > 65536 || data.Any(b => b == 0)) return false;
            string s = Encoding.UTF8.GetString(data).Trim();
            int colon = s.IndexOf(':');
            if (colon <= 0 || s.Contains('\n')) return false;
            return Resources.Components(s.Substring(colon + 1)).All(c => Resources.ComponentType(c.Key) != null);
        }
    }

    /// <summary>An HTTP GET, sent to $GAME_HTTP_BASE/host/path?query (default http://127.0.0.1:18080):
    /// never to the host the URL names.</summary>
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task<Tuple<string, byte[]>> request;
        AssetBundle bundle;
        Texture2D tex;

        public WWW(string url)
        {
            this.url = url;
            string target = Map(url);
            request = Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage r = await client.GetAsync(target).ConfigureAwait(false))
                    {
                        byte[] body = await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        return Tuple.Create(r.IsSuccessStatusCode ? null : (int)r.StatusCode + " " + r.ReasonPhrase, body);
                    }
                }
                catch (Exception e) { return Tuple.Create(e.GetBaseException().Message ?? "request failed", new byte[0]); }
            });
        }

        /// <summary>The address a URL is sent to.</summary>
        internal static string Map(string url)
        {
            string b = Environment.GetEnvironmentVariable("GAME_HTTP_BASE");
            if (string.IsNullOrEmpty(b)) b = "http://127.0.0.1:18080";
            Uri u;
            if (!Uri.TryCreate(url, UriKind.Absolute, out u)) return b.TrimEnd('/') + "/" + url.TrimStart('/');
            // Only the host, path and query are kept, with the host as the first path segment, and
            // the scheme, port and fragment are dropped. Unity sends the request to the URL
            // itself.
            return b.TrimEnd('/') + "/" + u.Host + u.AbsolutePath + u.Query;
        }

        public string url { get; private set; }
        public bool isDone { get { return request.IsCompleted; } }
        /// <summary>
        /// Only 0 or 1, where Unity's WWW reports how much has arrived.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public string error { get { return request.Result.Item1; } }
        public byte[] bytes { get { return request.Result.Item2; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        /// <summary>
        /// A blank 2x2 texture whatever was downloaded, where Unity's WWW decodes the response as
        /// an image.
        /// </summary>
        public Texture2D texture { get { return tex ?? (tex = new Texture2D(2, 2) { name = url }); } }
        public AssetBundle assetBundle { get { return bundle ?? (bundle = AssetBundle.FromBytes(bytes)); } }
        /// <summary>
        /// Does nothing, where Unity's Dispose aborts a download still running.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>Kept in $GAME_PERSISTENT_DIR/PlayerPrefs.txt (Application.persistentDataPath), one "key\ttype\tvalue" a line
    /// (type i or s; tabs, newlines and backslashes escaped).</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string file;

        static Dictionary<string, object> All()
        {
            string f = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
            if (prefs != null && f == file) return prefs;
            file = f;
            prefs = new Dictionary<string, object>();
            if (File.Exists(f))
                foreach (string l in File.ReadAllLines(f))
                {
                    string[] p = l.Split(new[] { '\t' }, 3);
                    if (p.Length < 3) continue;
                    string v = Unescape(p[2]);
                    prefs[Unescape(p[0])] = p[1] == "i" ? (object)int.Parse(v, CultureInfo.InvariantCulture) : v;
                }
            return prefs;
        }
        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        public static void Save()
        {
            var sb = new StringBuilder();
            foreach (var p in All())
                sb.Append(Escape(p.Key)).Append(p.Value is int ? "\ti\t" : "\ts\t")
                  .Append(Escape(Convert.ToString(p.Value, CultureInfo.InvariantCulture))).Append('\n');
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, sb.ToString());
        }
        /// <summary>
        /// Every set rewrites the whole file at once, where Unity keeps changes in memory until
        /// Save or quit.
        /// </summary>
        static void Set(string key, object value) { All()[key] = value; Save(); }

        /// <summary>
        /// Only int and string values exist here, while Unity's PlayerPrefs also stores floats.
        /// </summary>
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key, int defaultValue) { object v; return All().TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
        public static string GetString(string key, string defaultValue) { object v; return All().TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
        public static bool HasKey(string key) { return All().ContainsKey(key); }
        public static void DeleteKey(string key) { if (All().Remove(key)) Save(); }
        public static void DeleteAll() { All().Clear(); Save(); }
    }
}
