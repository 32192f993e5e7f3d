// Stands in for the Unity player loop: the scene registry, lifecycle messages by reflection, Instantiate's
// cloning, coroutines, Invoke and deferred Destroy. A host program drives it through UnityEngineHost.Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEngineHost
{
    public static class Engine
    {
        internal sealed class Invocation
        {
            internal readonly MonoBehaviour owner; internal readonly string method; internal float at; internal readonly float repeat;
            internal Invocation(MonoBehaviour owner, string method, float at, float repeat) { this.owner = owner; this.method = method; this.at = at; this.repeat = repeat; }
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<ScriptableObject> assets = new List<ScriptableObject>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        internal static float time, deltaTime;
        internal static int frameCount;
        internal static bool quitRequested;

        /// <summary>Log output of Debug.Log and friends (the console by default; null keeps quiet).</summary>
        public static TextWriter Log { get; set; } = Console.Out;
        /// <summary>Called by SceneManager.LoadScene with the scene's name once the old scene's objects are gone.</summary>
        public static Action<string> SceneLoader { get; set; }
        /// <summary>Folder that Resources.Load reads (default: Resources/ beside the program).</summary>
        public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
        /// <summary>File that PlayerPrefs keeps (default: $UNITY_PLAYERPREFS, else PlayerPrefs.txt beside the program).</summary>
        public static string PlayerPrefsPath
        {
            get { return PlayerPrefs.path ?? Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") ?? Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt"); }
            set { PlayerPrefs.path = value; PlayerPrefs.values = null; }
        }
        /// <summary>True once Application.Quit or Quit() has run OnApplicationQuit.</summary>
        public static bool HasQuit { get; private set; }
        /// <summary>What the IMGUI code drew in the last frame's OnGUI, in order; buttons carry their number.</summary>
        public static IReadOnlyList<GuiItem> Drawn { get { return GUI.lastDrawn; } }
        /// <summary>Clicks IMGUI button (or toggle, grid cell) number n of the last frame during the next frame's OnGUI.</summary>
        public static void Click(int number) { GUI.click = number; }

        /// <summary>Runs one frame: Start, Update, Invoke and coroutines, LateUpdate, OnGUI, end of frame, Destroy.</summary>
        public static void Frame(float seconds = 1f / 30f)
        {
            deltaTime = seconds;
            time += seconds;
            frameCount++;
            foreach (var b in Behaviours().Where(b => b.isActiveAndEnabled && b.awoken && !b.started))
            {
                b.started = true;
                if (Call(b, "Start") is IEnumerator routine && b) StartRoutine(b, routine, null);
            }
            foreach (var b in Behaviours()) if (b.started && b.isActiveAndEnabled) Call(b, "Update");
            foreach (var i in invokes.Where(i => i.at <= time).ToList())
            {
                if (i.repeat > 0f) i.at += i.repeat; else invokes.Remove(i);
                if (i.owner) Call(i.owner, i.method);
            }
            Resume(false);
            foreach (var b in Behaviours()) if (b.started && b.isActiveAndEnabled) Call(b, "LateUpdate");
            GUI.BeginFrame();
            foreach (var b in Behaviours()) if (b.isActiveAndEnabled && b.awoken) Call(b, "OnGUI");
            GUI.EndFrame();
            Resume(true);
            foreach (var d in doomed.Where(d => d.Value <= time).ToList()) { doomed.Remove(d); DestroyNow(d.Key); }
            if (quitRequested && !HasQuit) Quit();
        }

        /// <summary>Runs OnApplicationQuit, then destroys every object and saves PlayerPrefs.</summary>
        public static void Quit()
        {
            HasQuit = true;
            foreach (var b in Behaviours()) Call(b, "OnApplicationQuit");
            foreach (var go in Roots().Select(t => t.gameObject).ToList()) DestroyNow(go);
            PlayerPrefs.Save();
        }

        /// <summary>Forgets the whole scene without messages and starts time again: a fresh player for the next run.</summary>
        public static void Reset()
        {
            foreach (var go in objects) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
            foreach (var a in assets) a.destroyed = true;
            objects.Clear(); assets.Clear(); invokes.Clear(); routines.Clear(); doomed.Clear();
            time = deltaTime = 0f; frameCount = 0; quitRequested = HasQuit = false;
            GUI.ResetState();
            PlayerPrefs.values = null;
        }

        internal static List<Transform> Roots() { return objects.Where(g => g.transform.parent == null).Select(g => g.transform).ToList(); }
        internal static IEnumerable<GameObject> Tree(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform.children.ToList())
                foreach (var g in Tree(child.gameObject)) yield return g;
        }
        static List<MonoBehaviour> Behaviours() { return objects.ToList().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList(); }

        internal static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            foreach (var go in objects.ToList().Where(g => includeInactive || g.activeInHierarchy))
            {
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.components.Where(type.IsInstanceOfType)) yield return c;
            }
            foreach (var a in assets.Where(type.IsInstanceOfType).ToList()) yield return a;
        }

        // ---- components and lifecycle ----
        internal static object New(Type type) { return Activator.CreateInstance(type, true); }

        internal static Component AddRaw(GameObject go, Type type)
        {
            if (type == typeof(RectTransform) && go.components.Count > 0)
            {
                var old = go.transform;
                if (old is RectTransform) return old;
                var rt = new RectTransform { owner = go, parentTransform = old.parentTransform, localPos = old.localPos, localRot = old.localRot, localScl = old.localScl };
                rt.children.AddRange(old.children);
                foreach (var child in rt.children) child.parentTransform = rt;
                if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rt;
                go.components[0] = rt;
                old.destroyed = true;
                return rt;
            }
            var c = (Component)New(type);
            c.owner = go;
            go.components.Add(c);
            return c;
        }

        internal static Component Add(GameObject go, Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var required in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (required != null && go.GetComponent(required) == null) Add(go, required);
            var c = AddRaw(go, type);
            Fill(c, 0);
            if (go.activeInHierarchy) Wake(c);
            return c;
        }

        internal static ScriptableObject AddAsset(ScriptableObject asset)
        {
            assets.Add(asset);
            Fill(asset, 0);
            asset.hideFlags = HideFlags.None;
            Call(asset, "Awake");
            Call(asset, "OnEnable");
            return asset;
        }

        // Like Unity's serializer, gives serialized fields of a new component non-null values (events, lists, strings).
        static void Fill(object target, int depth)
        {
            foreach (var f in SerializedFields(target.GetType()).Where(f => f.GetValue(target) == null))
            {
                var type = f.FieldType;
                object value = type == typeof(string) ? "" : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0)
                    : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? New(type)
                    : typeof(Object).IsAssignableFrom(type) || typeof(IEnumerable).IsAssignableFrom(type) || type.IsAbstract || depth > 7
                        || !Serializable(type) || type.GetConstructor(Type.EmptyTypes) == null ? null
                    : New(type);
                if (value == null) continue;
                if (!(value is IEnumerable)) Fill(value, depth + 1);
                f.SetValue(target, value);
            }
        }

        static bool Serializable(Type type) { return type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type); }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool ours = t.Assembly == typeof(Engine).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && (ours || f.IsPublic || f.IsDefined(typeof(SerializeField)))) yield return f;
            }
        }

        static void Wake(Component c)
        {
            if (!c || !c.gameObject.activeInHierarchy) return;
            if (!c.awoken) { c.awoken = true; if (c is MonoBehaviour) Call(c, "Awake"); }
            if (c is Behaviour b && b.enabled && !b.enableCalled && b.gameObject.activeInHierarchy)
            {
                b.enableCalled = true;
                if (b is MonoBehaviour) Call(b, "OnEnable");
            }
        }

        static void Sleep(Component c)
        {
            if (c is MonoBehaviour mb) StopRoutines(r => r.owner == mb);
            if (!c.enableCalled) return;
            c.enableCalled = false;
            if (c is MonoBehaviour) Call(c, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.awoken && b.gameObject.activeInHierarchy)
            {
                if (b.enabled) Wake(b);
                else if (b.enableCalled) { b.enableCalled = false; if (b is MonoBehaviour) Call(b, "OnDisable"); }
            }
        }

        static void Activation(GameObject go, Action change)
        {
            bool was = go.activeInHierarchy;
            change();
            bool now = go.activeInHierarchy;
            if (now && !was) foreach (var g in Tree(go).Where(g => g.activeInHierarchy)) foreach (var c in g.components.ToList()) Wake(c);
            if (was && !now) foreach (var g in Tree(go)) foreach (var c in g.components.ToList()) Sleep(c);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.active != value) Activation(go, () => go.active = value);
        }

        internal static void Reparent(Transform t, Transform parent)
        {
            if (t.parentTransform == parent) return;
            Activation(t.gameObject, () =>
            {
                t.parentTransform?.children.Remove(t);
                t.parentTransform = parent;
                parent?.children.Add(t);
            });
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (obj) doomed.Add(new KeyValuePair<Object, float>(obj, time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) foreach (var g in Tree(go)) foreach (var c in g.components.ToList()) Sleep(c);
                foreach (var g in Tree(go).Reverse().ToList())
                {
                    foreach (var c in g.components.ToList()) if (c.awoken && c is MonoBehaviour) Call(c, "OnDestroy");
                    foreach (var c in g.components) c.destroyed = true;
                    objects.Remove(g);
                    g.destroyed = true;
                }
                go.transform.parentTransform?.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                if (c is Transform) return;
                Sleep(c);
                if (c.awoken && c is MonoBehaviour) Call(c, "OnDestroy");
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else
            {
                if (obj is ScriptableObject so && assets.Remove(so)) { Call(so, "OnDisable"); Call(so, "OnDestroy"); }
                obj.destroyed = true;
            }
            invokes.RemoveAll(i => !i.owner);
        }

        // ---- scenes ----
        internal static void LoadScene(string name)
        {
            foreach (var t in Roots().Where(t => !t.gameObject.keepOnLoad)) DestroyNow(t.gameObject);
            UnityEngine.SceneManagement.SceneManager.activeScene = name;
            SceneLoader?.Invoke(name);
            int index = UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex;
            foreach (var b in Behaviours().Where(b => b.awoken)) Call(b, "OnLevelWasLoaded", index);
        }

        // ---- messages by reflection ----
        internal static object Call(Object target, string name, params object[] args)
        {
            var type = target.GetType();
            var key = type.FullName + "." + name + "/" + args.Length;
            if (!methods.TryGetValue(key, out var method))
            {
                for (var t = type; method == null && t != null && t != typeof(Object); t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
                methods[key] = method;
            }
            if (method == null) return null;
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void Message(IEnumerable<GameObject> targets, string name, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var mb in targets.ToList().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
            {
                bool takesValue = HasMethod(mb, name, 1);
                if (!takesValue && !HasMethod(mb, name, 0)) continue;
                received = true;
                Call(mb, name, takesValue ? new[] { value } : new object[0]);
            }
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        static bool HasMethod(Object target, string name, int parameters)
        {
            for (var t = target.GetType(); t != typeof(Object); t = t.BaseType)
                if (t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Any(m => m.Name == name && m.GetParameters().Length == parameters)) return true;
            return false;
        }

        // ---- coroutines ----
        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            var r = new Coroutine { owner = owner, method = method };
            r.stack.Push(routine);
            routines.Add(r);
            Step(r);
            return r;
        }

        internal static void StopRoutines(Predicate<Coroutine> match)
        {
            foreach (var r in routines.Where(r => match(r))) r.done = true;
            routines.RemoveAll(r => r.done);
        }

        static void Resume(bool endOfFrame)
        {
            foreach (var r in routines.ToList())
            {
                if (r.done) continue;
                if (!r.owner || !r.owner.gameObject.activeInHierarchy) { r.done = true; continue; }
                bool ready = endOfFrame ? r.wait is WaitForEndOfFrame
                    : !(r.wait is WaitForEndOfFrame) && r.yieldedFrame < frameCount && (
                        r.wait is WaitForSeconds ? time >= r.resumeAt
                        : r.wait is CustomYieldInstruction c ? !c.keepWaiting
                        : r.wait is Coroutine other ? other.done
                        : true);
                if (ready) Step(r);
            }
            routines.RemoveAll(r => r.done);
        }

        static void Step(Coroutine r)
        {
            while (!r.done)
            {
                var top = r.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); r.done = true; break; }
                if (!moved)
                {
                    r.stack.Pop();
                    if (r.stack.Count == 0) r.done = true;
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction)) { r.stack.Push(nested); continue; }
                r.wait = current;
                r.yieldedFrame = frameCount;
                if (current is WaitForSeconds w) r.resumeAt = time + w.seconds;
                break;
            }
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null)
            {
                var copy = (Object)New(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return copy is ScriptableObject so ? AddAsset(so) : copy;
            }
            var root = Shell(go, map);
            root.name = go.name + "(Clone)";
            foreach (var pair in map.ToList()) if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map, 0);
            if (parent != null) root.transform.SetParent(parent, false);
            Activation(root, () => root.active = go.active);
            return map[original];
        }

        static GameObject Shell(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { layer = source.layer, tag = source.tag, active = source.active };
            if (map.Count == 0) go.active = false;
            map[source] = go;
            if (source.transform is RectTransform) AddRaw(go, typeof(RectTransform));
            map[source.transform] = go.transform;
            foreach (var c in source.components.Skip(1)) map[c] = AddRaw(go, c.GetType());
            foreach (var child in source.transform.children)
            {
                var t = Shell(child.gameObject, map).transform;
                t.parentTransform = go.transform;
                go.transform.children.Add(t);
            }
            return go;
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in SerializedFields(source.GetType()))
                if (CloneValue(f.GetValue(source), f.FieldType, map, depth, out var value)) f.SetValue(target, value);
        }

        static bool CloneValue(object value, Type type, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = value;
            if (value == null || value is string || type.IsPrimitive || type.IsEnum || type.IsValueType) return true;
            if (value is Object o) { if (map.TryGetValue(o, out var mapped)) result = mapped; return true; }
            if (depth > 7) return false;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    if (CloneValue(array.GetValue(i), type.GetElementType(), map, depth + 1, out var item)) copy.SetValue(item, i);
                result = copy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)New(type);
                foreach (var element in (IList)value)
                    copy.Add(CloneValue(element, type.GetGenericArguments()[0], map, depth + 1, out var item) ? item : null);
                result = copy;
                return true;
            }
            if (!Serializable(value.GetType()) || value is IEnumerable || value is Delegate) return false;
            result = New(value.GetType());
            CopyFields(value, result, map, depth + 1);
            return true;
        }
    }

    /// <summary>One IMGUI call of the last frame: Label, Box, Button, Toggle or Grid, its text, and a number for what can be clicked.</summary>
    public sealed class GuiItem
    {
        public string Kind { get; internal set; }
        public string Text { get; internal set; }
        public int Number { get; internal set; }
        public override string ToString() { return Number > 0 ? "[" + Number + "] " + Text : Kind + ": " + Text; }
    }
}
