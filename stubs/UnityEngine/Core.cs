// Stands in for Unity's runtime services: Time, Application, Debug, PlayerPrefs (kept in a file), Resources (text
// assets from the output's Resources/ folder), scenes, Screen and Input (no input), cameras and the plain
// components, attributes and enums the game names. Rendering, audio and physics answer neutrally.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngineHost;

namespace UnityEngine
{
    public static class Time
    {
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        public static float time { get { return Engine.time; } }
        public static float deltaTime { get { return Engine.deltaTime; } }
        public static float unscaledDeltaTime { get { return Engine.deltaTime; } }
        public static int frameCount { get { return Engine.frameCount; } }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
    }

    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            Engine.Log?.WriteLine(type == LogType.Log ? text : type + ": " + text);
            Application.Raise(text, stackTrace, type);
        }
        public static void Log(object message) { Write(LogType.Log, message, ""); }
        /// <summary>
        /// The context object is dropped; Unity uses it to point at that object in the editor.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message, ""); }
        public static void LogError(object message) { Write(LogType.Error, message, Environment.StackTrace); }
        public static void Break() { }
        internal static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Raise(string condition, string stackTrace, LogType type) { logMessageReceived?.Invoke(condition, stackTrace, type); }

        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return false; } }
        public static RuntimePlatform platform
        {
            get { return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer; }
        }
        public static string bundleIdentifier { get { return Environment.GetEnvironmentVariable("UNITY_BUNDLE_IDENTIFIER") ?? ""; } }
        /// <summary>
        /// The URL is only logged, where Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
        /// <summary>
        /// Only a flag is set and the process goes on running, where Unity closes the player.
        /// </summary>
        public static void Quit() { Engine.quitRequested = true; }
    }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class PlayerPrefs
    {
        internal static string path;
        internal static Dictionary<string, object> values;

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                var file = Engine.PlayerPrefsPath;
                if (File.Exists(file))
                    foreach (var line in File.ReadAllLines(file, Encoding.UTF8))
                    {
                        var parts = line.Split('\t');
                        if (parts.Length != 3) continue;
                        string key = Unescape(parts[1]), text = Unescape(parts[2]);
                        values[key] = parts[0] == "i" ? int.Parse(text) : (object)text;
                    }
                return values;
            }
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

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; }
        /// <summary>
        /// Values reach disk only through this call, as tab-separated lines at
        /// Engine.PlayerPrefsPath, not in Unity's per-platform preference store.
        /// </summary>
        public static void Save()
        {
            if (values == null) return;
            var file = Engine.PlayerPrefsPath;
            var dir = Path.GetDirectoryName(Path.GetFullPath(file));
            Directory.CreateDirectory(dir);
            File.WriteAllLines(file, values.Select(p => (p.Value is int ? "i" : "s") + "\t" + Escape(p.Key) + "\t" + Escape(p.Value.ToString())), Encoding.UTF8);
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; } = "";
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        /// <summary>
        /// Only TextAsset files from the Resources folder load; a request for any other asset type
        /// gives null, where Unity loads sprites, clips, prefabs and so on.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
            var dir = Path.Combine(Engine.ResourcesPath, Path.GetDirectoryName(path) ?? "");
            var name = Path.GetFileName(path);
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name) : null;
            return file == null ? null : new TextAsset { name = name, text = File.ReadAllText(file) };
        }
        public static Object[] FindObjectsOfTypeAll(Type type) { return Engine.Find(type, true).ToArray(); }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Engine.Find(typeof(T), true).OfType<T>().ToArray(); }
        public static void UnloadUnusedAssets() { }
    }

    public static class Screen
    {
        /// <summary>
        /// The size and dpi are fixed, where Unity reports the real display or window.
        /// </summary>
        public static int width { get { return 1024; } }
        public static int height { get { return 768; } }
        public static float dpi { get { return 96f; } }
        public static int sleepTimeout { get; set; } = -2;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return Environment.MachineName; } }
    }

    public static class Profiler
    {
        public static uint usedHeapSize { get { return (uint)Math.Min(GC.GetTotalMemory(false), uint.MaxValue); } }
    }

    public enum TouchPhase { Began }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static int touchCount { get { return 0; } }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static bool GetKey(KeyCode key) { return false; }
        public static bool GetKeyDown(KeyCode key) { return false; }
    }

    public enum KeyCode { None = 0, Pause = 19, Escape = 27 }

    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2 }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public enum TextAnchor { UpperLeft = 0, MiddleLeft = 3, MiddleCenter = 4 }

    public struct LayerMask
    {
        static readonly string[] builtin = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public int value { get; set; }
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }
        /// <summary>
        /// Only Unity's built-in layer names are known, so a project's own layer names give -1
        /// here.
        /// </summary>
        public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(builtin, layerName); }
    }

    // ---- components that do nothing headless ----
    public class Camera : Behaviour
    {
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public Rect pixelRect { get { return new Rect(0f, 0f, pixelWidth, pixelHeight); } }
        public static Camera current { get { return null; } }
        /// <summary>
        /// Any Camera in the scene is returned, and one is created when none exists, where Unity
        /// returns the first enabled camera tagged MainCamera or null.
        /// </summary>
        public static Camera main
        {
            get
            {
                return (Camera)Object.FindObjectOfType(typeof(Camera)) ?? new GameObject("Main Camera", typeof(Camera)).GetComponent<Camera>();
            }
        }
        // A 2D view looking down +z at the camera's x/y, orthographicSize world units from centre to top.
        float PixelsPerUnit { get { return pixelHeight / (2f * orthographicSize); } }
        /// <summary>
        /// The mapping is always orthographic and ignores the camera's rotation, even with
        /// orthographic false, where Unity projects through the camera's real view and projection.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var p = transform.position;
            return new Vector3((position.x - p.x) * PixelsPerUnit + pixelWidth / 2f, (position.y - p.y) * PixelsPerUnit + pixelHeight / 2f, position.z - p.z);
        }
        internal Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var p = transform.position;
            return new Vector3((position.x - pixelWidth / 2f) / PixelsPerUnit + p.x, (position.y - pixelHeight / 2f) / PixelsPerUnit + p.y, position.z + p.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var s = WorldToScreenPoint(position);
            return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z);
        }
        public Ray ScreenPointToRay(Vector3 position) { return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)), Vector3.forward); }
    }

    public class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
        public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }
    }

    public static class RectTransformUtility
    {
        // Screen space is taken as the world space of an overlay canvas.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
        /// <summary>
        /// The screen point itself is returned as the world point, with no projection onto the
        /// rectangle's plane as Unity does.
        /// </summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = screenPoint;
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return rect.rect.Contains(rect.InverseTransformPoint(screenPoint));
        }
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return cam != null ? cam.WorldToScreenPoint(worldPoint) : worldPoint; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
    }

    public static class Physics
    {
        /// <summary>
        /// Nothing is ever hit, as no collider takes part in a cast, where Unity tests the scene's
        /// colliders.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { hitInfo = new RaycastHit(); return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Raycast(ray, out hitInfo); }
        public static RaycastHit[] RaycastAll(Ray ray) { return new RaycastHit[0]; }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return new RaycastHit[0]; }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) { return new RaycastHit[0]; }
    }

    public class SpringJoint2D : Behaviour
    {
        public Vector2 connectedAnchor { get; set; }
        public float distance { get; set; }
    }

    public class Collision2D
    {
        public GameObject gameObject { get; set; }
        public Transform transform { get { return gameObject != null ? gameObject.transform : null; } }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop, where in Unity it turns false once a non-looping clip
        /// ends.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class ParticleSystem : Component
    {
        public bool loop { get; set; }
        public float time { get; set; }
        public bool isPlaying { get; private set; }
        public void Play(bool withChildren = true) { isPlaying = true; }
        public void Stop(bool withChildren = true) { isPlaying = false; }
        public void Clear(bool withChildren = true) { }
    }

    public class Animation : Behaviour { }
    public class Mesh : Object { }
    public class MissingReferenceException : Exception { }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        readonly Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        public void Apply() { }
    }

    public class Texture3D : Texture { }

    public class Sprite : Object
    {
        public Rect rect { get; set; }
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
    }

    public class Renderer : Component
    {
        Material[] materialList = { new Material() };
        public bool enabled { get; set; } = true;
        public Material[] materials { get { return materialList; } set { materialList = value; } }
    }

    // ---- attributes (data only) ----
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    public abstract class PropertyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : PropertyAttribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : PropertyAttribute
    {
        public TextAreaAttribute() { }
        public TextAreaAttribute(int minLines, int maxLines) { }
    }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] types;
        public RequireComponent(Type requiredComponent) { types = new[] { requiredComponent }; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { types = new[] { requiredComponent, requiredComponent2 }; }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
        public int order { get; set; }
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        internal int buildIndex;
    }

    public static class SceneManager
    {
        internal static string activeScene = "";
        internal static int activeIndex = -1;
        public static Scene GetActiveScene() { return new Scene { name = activeScene, buildIndex = activeIndex }; }
        public static void LoadScene(string sceneName) { activeIndex = -1; Engine.LoadScene(sceneName); }
        public static void LoadScene(int sceneBuildIndex) { activeIndex = sceneBuildIndex; Engine.LoadScene(sceneBuildIndex.ToString()); }
        /// <summary>
        /// Nothing is unloaded; the call only reports whether the name is the active scene's.
        /// </summary>
        public static bool UnloadScene(string sceneName) { return sceneName == activeScene; }
        public static bool UnloadScene(int sceneBuildIndex) { return sceneBuildIndex == activeIndex; }
    }
}

namespace UnityEngine.Assertions
{
    // Imported by game files that call none of its members.
    public static class Assert { }
}
