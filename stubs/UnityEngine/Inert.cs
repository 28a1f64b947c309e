// Stand-in for the Unity engine (a host these machines lack; see README): the inert parts.
// Rendering, audio, particles, lights, the device and the platform keep what the game sets and
// answer plainly; an animation clip or audio clip plays for its length and ends.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers }

    public class AnimationClip : Object
    {
        public readonly List<AnimationEvent> events = new List<AnimationEvent>();
        /// <summary>A blank clip lasts one second, unless a prefab line gives its length (`_camAnim.length=5`).</summary>
        public float length = 1f;
        public WrapMode wrapMode;
        public void AddEvent(AnimationEvent evt) { events.Add(evt); }
    }

    public sealed class AnimationEvent
    {
        public string functionName;
        public float time;
        public int intParameter;
    }

    public sealed class AnimationState
    {
        internal Animation owner;
        internal bool enabledField;
        public string name;
        public AnimationClip clip;
        public float time, speed = 1f, weight;
        public int layer;
        public WrapMode wrapMode;
        public bool enabled { get { return enabledField; } set { enabledField = value; } }
        public float length { get { return clip.length; } }
        public float normalizedTime { get { return length > 0 ? time / length : 0f; } set { time = value * length; } }
        public void AddMixingTransform(Transform mix) { }
        public void AddMixingTransform(Transform mix, bool recursive) { }
        public void RemoveMixingTransform(Transform mix) { }
    }

    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        readonly Queue<string> queued = new Queue<string>();
        AnimationClip defaultClip;
        public AnimationCullingType cullingType;

        // A blank animation's default clip is a blank clip named after its object.
        public AnimationClip clip
        {
            get { if (defaultClip == null) clip = new AnimationClip { name = name }; return defaultClip; }
            set { defaultClip = value; if (value != null && Find(value.name) == null) AddClip(value, value.name); }
        }
        AnimationState Find(string name) { return states.FirstOrDefault(s => s.name == name); }
        // A blank scene's animation has no clips: a state or clip asked for by name gets a blank clip of that name.
        AnimationState State(string name)
        {
            AnimationState s = Find(name);
            if (s == null) { AddClip(new AnimationClip { name = name }, name); s = Find(name); }
            return s;
        }
        /// <summary>
        /// An unknown name here adds a blank one-second state and returns it, unlike Unity, which
        /// gives null for a name with no state.
        /// </summary>
        public AnimationState this[string name] { get { return State(name); } }
        public void AddClip(AnimationClip clip, string newName)
        {
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState { owner = this, name = newName, clip = clip, wrapMode = clip.wrapMode });
            if (defaultClip == null) defaultClip = clip;
        }
        public AnimationClip GetClip(string name) { return State(name).clip; }
        public int GetClipCount() { return Clips().Count; }

        public bool Play() { return Play(clip.name); }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
        /// <summary>
        /// A name with no clip gets a blank clip here, and Play always returns true, unlike Unity,
        /// which returns false when the animation cannot be played.
        /// </summary>
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState s = State(animation);
            foreach (AnimationState o in states)
                if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) { o.enabledField = false; o.time = 0; }
            if (!s.enabledField) s.time = 0f;
            s.enabledField = true;
            s.weight = 1f;
            return true;
        }
        /// <summary>
        /// The fade length is ignored, so the switch is instant here, unlike Unity, which blends
        /// the states' weights over fadeLength seconds.
        /// </summary>
        public void CrossFade(string animation, float fadeLength) { Play(animation); }
        public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation, mode); }
        public AnimationState CrossFadeQueued(string animation) { return PlayQueued(animation); }
        public AnimationState CrossFadeQueued(string animation, float fadeLength) { return PlayQueued(animation); }
        AnimationState PlayQueued(string animation)
        {
            if (isPlaying) queued.Enqueue(animation);
            else Play(animation);
            return State(animation);
        }
        public void Stop() { queued.Clear(); foreach (AnimationState s in states) { s.enabledField = false; s.time = 0; } }
        public bool isPlaying { get { return states.Any(s => s.enabledField); } }
        public bool IsPlaying(string name) { AnimationState s = Find(name); return s != null && s.enabledField; }
        /// <summary>
        /// Sampling does nothing here, unlike Unity, which applies the current state times to the
        /// animated transforms at once.
        /// </summary>
        public void Sample() { }
        public IEnumerator GetEnumerator() { return Clips().ToList().GetEnumerator(); }
        // The states, the default clip's among them (reading it adds it).
        List<AnimationState> Clips() { AnimationClip made = clip; return states; }

        // Advances each playing state; events fire at their time; a clip that isn't looped ends at its length.
        internal void Tick(float dt)
        {
            foreach (AnimationState s in states.ToArray())
            {
                if (!s.enabledField) continue;
                float from = s.time, len = s.length;
                s.time += dt * s.speed;
                foreach (AnimationEvent e in s.clip.events.ToArray())
                    if (e.time > from && e.time <= s.time || (from == 0f && e.time == 0f)) Fire(e);
                if (s.time < len || destroyed) continue;
                WrapMode w = s.wrapMode != WrapMode.Default ? s.wrapMode : s.clip.wrapMode;
                if (w == WrapMode.Loop || w == WrapMode.PingPong) s.time = len > 0 ? s.time % len : 0f;
                else if (w == WrapMode.ClampForever) s.time = len;
                else { s.enabledField = false; s.time = 0f; }
            }
            if (!isPlaying && queued.Count > 0) Play(queued.Dequeue());
        }

        void Fire(AnimationEvent e)
        {
            foreach (MonoBehaviour b in gameObject.GetComponents<MonoBehaviour>())
            {
                var m = Engine.FindMethod(b.GetType(), e.functionName, 1);
                if (m == null) { m = Engine.FindMethod(b.GetType(), e.functionName, 0); if (m != null) Engine.Invoke(b, m, null); continue; }
                Type p = m.GetParameters()[0].ParameterType;
                Engine.Invoke(b, m, p == typeof(AnimationEvent) ? (object)e : p == typeof(int) ? (object)e.intParameter : null);
            }
        }
    }

    public class Renderer : Component
    {
        Material mat;
        Material[] mats;
        public bool enabled = true;
        /// <summary>
        /// Material and sharedMaterial give one and the same object here, unlike Unity, where
        /// reading material gives this renderer its own copy of the shared material.
        /// </summary>
        public Material material { get { return mat ?? (mat = new Material { name = name }); } set { mat = value; mats = null; } }
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public Material[] materials { get { return mats ?? new[] { material }; } set { mats = value; mat = value != null && value.Length > 0 ? value[0] : null; } }
    }
    public class MeshRenderer : Renderer { }
    public class ParticleRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Transform rootBone;
        public Transform[] bones = new Transform[0];
        public bool updateWhenOffscreen;
    }

    public class Shader : Object
    {
        public bool isSupported { get { return true; } }
        /// <summary>
        /// Any name gives a new shader here, so the result is never null, unlike Unity, which gives
        /// null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader;
        public Material() { shader = new Shader(); }   // a material always has its shader
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; foreach (var p in source.props) props[p.Key] = p.Value; name = source.name; }
        T Get<T>(string n, T otherwise) { object v; return props.TryGetValue(n, out v) && v is T ? (T)v : otherwise; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return Get<Texture>("_MainTex", null); } set { props["_MainTex"] = value; } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return Get("_MainTex_ST", Vector2.one); } set { props["_MainTex_ST"] = value; } }
        /// <summary>
        /// Always true here, unlike Unity, which reports whether the material's shader declares the
        /// property.
        /// </summary>
        public bool HasProperty(string n) { return true; }
        public void SetFloat(string n, float v) { props[n] = v; }
        public float GetFloat(string n) { return Get(n, 0f); }
        public void SetColor(string n, Color c) { props[n] = c; }
        public Color GetColor(string n) { return Get(n, Color.white); }
        public void SetTextureOffset(string n, Vector2 o) { props[n + "_Offset"] = o; }
        Vector2 GetTextureOffset(string n) { return Get(n + "_Offset", Vector2.zero); }
    }

    public class Texture : Object
    {
        int w = 2, h = 2;
        public virtual int width { get { return w; } set { w = value; } }
        public virtual int height { get { return h; } set { h = value; } }
    }
    public class Texture2D : Texture
    {
        internal Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }
    public class RenderTexture : Texture { }

    public static class Graphics
    {
        /// <summary>
        /// No Blit overload writes anything to dest here, unlike Unity, which copies source into
        /// dest, through the material's shader when one is given.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public static class RenderSettings
    {
        public static bool fog;
        public static Color ambientLight, fogColor;
        public static float fogStartDistance, fogEndDistance = 300f;
    }

    public static class QualitySettings
    {
        public static void DecreaseLevel(bool applyExpensiveChanges) { }
    }

    /// <summary>Conversions use real projection math on the fixed screen (Screen.width x Screen.height).</summary>
    public class Camera : Behaviour
    {
        float aspectSet = -1f;
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f;
        public bool orthographic;
        public int cullingMask = -1;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

        public static Camera main
        {
            get
            {
                return Engine.FindObjects(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");
            }
        }
        public float aspect { get { return aspectSet > 0 ? aspectSet : (float)Screen.width / Screen.height; } set { aspectSet = value; } }
        public int pixelWidth { get { return Screen.width; } }

        // Half the view's extent at distance 1 (perspective) or in world units (orthographic).
        Vector2 Half(float z)
        {
            float hy = orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(hy * aspect, hy);
        }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            Vector2 h = Half(l.z);
            if (Math.Abs(h.y) < 1e-10f) return new Vector3(0.5f, 0.5f, l.z);
            return new Vector3(0.5f + 0.5f * l.x / h.x, 0.5f + 0.5f * l.y / h.y, l.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
        Vector3 ViewportToWorldPoint(Vector3 v)
        {
            Vector2 h = Half(v.z);
            var l = new Vector3((v.x - 0.5f) * 2f * h.x, (v.y - 0.5f) * 2f * h.y, v.z);
            return transform.position + transform.rotation * l;
        }
        public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, p.z)); }
        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            Vector3 far = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane + 1f));
            return new Ray(orthographic ? near : transform.position, far - near);
        }
    }

    public class AudioListener : Behaviour { }

    public enum LightRenderMode { Auto, ForcePixel, ForceVertex }
    public class Light : Behaviour
    {
        public float intensity = 1f, range = 10f;
        public Color color = Color.white;
        public LightRenderMode renderMode;
        public int cullingMask = -1;
    }

    public class AudioClip : Object
    {
        float len = 1f;
        /// <summary>A blank clip lasts one second.</summary>
        public float length { get { return len; } set { len = value; } }
    }

    public class AudioSource : Behaviour
    {
        float started = float.NegativeInfinity;
        bool playing;
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, spatialBlend, maxDistance = 500f, minDistance = 1f, dopplerLevel = 1f, spread;
        public bool playOnAwake = true;
        public float time { get { return isPlaying ? Time.time - started : 0f; } set { started = Time.time - value; } }
        public bool isPlaying
        {
            get { return playing && clip != null && Time.time - started < clip.length / Math.Max(Math.Abs(pitch), 1e-3f); }
        }
        public void Play() { playing = true; started = Time.time; }
        /// <summary>
        /// Nothing plays here, and isPlaying and time are untouched, unlike Unity, which plays the
        /// clip once on this source.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
        public void Stop() { playing = false; }
    }

    public class ParticleSystem : Component
    {
        bool playing;
        public bool enableEmission = true;
        public float duration = 5f, startDelay, startLifetime = 5f, startSize = 1f, time;
        public bool isPlaying { get { return playing && gameObject.activeInHierarchy; } }
        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
        public void Play() { Play(true); }
        public void Play(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) p.playing = true; }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) p.playing = false; }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) p.time = 0; }
    }

    public class ParticleEmitter : Component
    {
        public bool emit = true, enabled = true;
        public float maxEnergy = 1f;
        public void Emit() { }
        public void ClearParticles() { }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    /// <summary>A fixed landscape screen, 1280 x 720.</summary>
    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static int sleepTimeout = SleepTimeout.SystemSetting;
        /// <summary>
        /// The size changes at once here and the full-screen flag is ignored, unlike Unity, which
        /// applies a resolution switch only when the current frame has finished.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Stand-in device"; } }
        public static string deviceName { get { return "stand-in"; } }
        /// <summary>$GAME_DEVICE_ID, else a fixed identifier.</summary>
        public static string deviceUniqueIdentifier
        {
            get { string id = Environment.GetEnvironmentVariable("GAME_DEVICE_ID"); return string.IsNullOrEmpty(id) ? "0123456789abcdef0123456789abcdef" : id; }
        }
        public static string operatingSystem { get { return "Android OS 6.0.1 / API-23"; } }
        public static int systemMemorySize { get { return 2048; } }
        public static bool supportsImageEffects { get { return true; } }
        public static bool supportsRenderTextures { get { return true; } }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public float deltaTime;
        public TouchPhase phase;
    }
    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, A = 97, D = 100, S = 115, W = 119 }
    public enum IMECompositionMode { Auto, On, Off }

    public static class Input
    {
        /// <summary>The touches of the current frame; the start's `touch` sets them.</summary>
        public static readonly List<Touch> SimulatedTouches = new List<Touch>();
        /// <summary>The keys held in the current frame, and those pressed in it; the start's `key` sets them.</summary>
        public static readonly HashSet<KeyCode> SimulatedKeys = new HashSet<KeyCode>(), SimulatedKeysDown = new HashSet<KeyCode>();
        public static int touchCount { get { return SimulatedTouches.Count; } }
        public static Touch GetTouch(int index) { return SimulatedTouches[index]; }
        public static bool GetKey(KeyCode key) { return SimulatedKeys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return SimulatedKeysDown.Contains(key); }
        public static IMECompositionMode imeCompositionMode;
    }

    public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
    public enum FullScreenMovieScalingMode { None, AspectFit, AspectFill, Fill }
    public static class Handheld
    {
        /// <summary>No movie plays.</summary>
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            Debug.Log("PlayFullScreenMovie: " + path);
            return false;
        }
    }

    /// <summary>Java calls return defaults (a blank object for an object, "" for a string).</summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return Blank<T>(); }
        public T GetStatic<T>(string fieldName) { return Blank<T>(); }
        static T Blank<T>()
        {
            if (typeof(T) == typeof(string)) return (T)(object)"";
            if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T))) return (T)(object)new AndroidJavaObject("");
            return default(T);
        }
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    /// <summary>No social platform: the local user is never authenticated.</summary>
    public static class Social
    {
        sealed class LocalUser : ILocalUser
        {
            public bool authenticated { get { return false; } }
            public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
        }
        static readonly ILocalUser user = new LocalUser();
        public static ILocalUser localUser { get { return user; } }
        public static void ShowAchievementsUI() { }
        public static void LoadAchievements(Action<IAchievement[]> callback) { if (callback != null) callback(new IAchievement[0]); }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
    public interface IAchievement
    {
        string id { get; }
        bool completed { get; }
    }
}
