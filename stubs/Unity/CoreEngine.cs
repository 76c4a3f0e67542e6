// Stand-in for the Unity engine: the frame loop (Engine), life cycle, messages, destruction, level loading, Time and Application.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime => Engine.deltaTime;
        public static float time => (float)Engine.time;
        public static float timeScale { get; set; } = 1f;
    }

    public static class Application
    {
        public static string loadedLevelName { get; internal set; } = "";
        /// <summary>
        /// Any name is accepted here, whereas Unity refuses, with an error, a level that is not in
        /// the build settings.
        /// </summary>
        public static void LoadLevel(string name) { Engine.pendingLevel = name; }
    }

    public static partial class Engine
    {
        /// <summary>
        /// Every frame advances by this fixed 1/30 s times timeScale, whereas Unity's deltaTime is
        /// the measured real time of the last frame.
        /// </summary>
        public const float FrameTime = 1f / 30;
        public static Action<string> LevelLoader;
        public static readonly List<Touch> Touches = new List<Touch>();
        public static readonly List<Action> Updaters = new List<Action>();
        public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static List<GameObject> Roots => roots;

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        internal static double time;
        internal static float deltaTime;
        internal static string pendingLevel;
        static int frame;

        // One frame: Start, Update, coroutines, Invoke, Updaters, LateUpdate, then end of frame (Destroy, level load).
        public static void Step()
        {
            // FixedUpdate, OnGUI and physics never run here, unlike in Unity's player loop.
            frame++;
            deltaTime = FrameTime * Time.timeScale;
            time += deltaTime;
            RunStarts();
            foreach (MonoBehaviour mb in behaviours.ToArray()) if (Running(mb)) CallNamed(mb, "Update");
            RunCoroutines();
            RunInvokes();
            foreach (Action u in Updaters.ToArray())
            {
                try { u(); } catch (Exception ex) { Report(ex); }
            }
            foreach (MonoBehaviour mb in behaviours.ToArray()) if (Running(mb)) CallNamed(mb, "LateUpdate");
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
            if (pendingLevel != null) LoadLevelNow();
            behaviours.RemoveAll(b => b.destroyed);
        }

        static bool Running(MonoBehaviour mb) => mb.started && !mb.destroyed && mb.enabledFlag && mb.go.activeInHierarchy;

        static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                MonoBehaviour[] batch = startQueue.ToArray();
                startQueue.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb.startQueued = false;
                    if (mb.started || mb.destroyed || !mb.enabledFlag || !mb.go.activeInHierarchy) continue;
                    mb.started = true;
                    if (CallNamed(mb, "Start") is IEnumerator e) StartCoroutine(mb, e, null);
                }
            }
        }

        static void LoadLevelNow()
        {
            string level = pendingLevel;
            pendingLevel = null;
            foreach (GameObject root in roots.ToArray()) if (!root.keep) DestroyNow(root);
            Application.loadedLevelName = level;
            // The engine loads no scene data itself: LevelLoader, set by the host, must build the
            // new level, and while LevelLoader is null the level is left empty.
            LevelLoader?.Invoke(level);
        }

        // Everything goes, DontDestroyOnLoad objects too, without callbacks; the clock, invokes and caches restart.
        public static void Reset()
        {
            foreach (GameObject root in roots.ToArray()) MarkDestroyed(root);
            roots.Clear();
            behaviours.Clear();
            startQueue.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroy.Clear();
            pendingLevel = null;
            time = 0;
            deltaTime = 0;
            frame = 0;
            Time.timeScale = 1f;
            Touches.Clear();
            Application.loadedLevelName = "";
            Resources.cache.Clear();
            PlayerPrefs.Unload();
        }

        // ---- life cycle ----

        internal static Component Attach(GameObject go, Type type)
        {
            // DisallowMultipleComponent is not checked here, so a second copy of such a script is
            // added where Unity refuses it.
            if (!typeof(Component).IsAssignableFrom(type) || type == typeof(Transform) || type.IsAbstract)
                throw new ArgumentException("Can't add component of type " + type);
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (go.GetComponent(r.type) == null) Attach(go, r.type);
            Component c = (Component)Activator.CreateInstance(type, true);
            // Unity serializes strings as "", never null.
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (f.FieldType == typeof(string) && f.GetValue(c) == null) f.SetValue(c, "");
            Add(go, c);
            return c;
        }

        static void Add(GameObject go, Component c)
        {
            c.go = go;
            go.components.Add(c);
            if (!go.asset && c is MonoBehaviour mb) behaviours.Add(mb);
        }

        // Awake (once), then OnEnable if the script is enabled and its object still active.
        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                CallNamed(mb, "Awake");
            }
            if (mb.enabledFlag && !mb.destroyed && mb.go.activeInHierarchy) Enable(mb);
        }

        internal static void Enable(MonoBehaviour mb)
        {
            if (mb.on) return;
            mb.on = true;
            CallNamed(mb, "OnEnable");
            if (!mb.started && !mb.startQueued) { mb.startQueued = true; startQueue.Add(mb); }
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.on) return;
            mb.on = false;
            CallNamed(mb, "OnDisable");
        }

        // go has just become active in the hierarchy: its scripts and its active children's wake, top down.
        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (c is MonoBehaviour mb && !mb.destroyed) Wake(mb);
            }
            foreach (Transform t in go.transform.children.ToArray())
                if (t.go.activeInHierarchy) Activate(t.go);
        }

        // go has just stopped being active: OnDisable, and its scripts' coroutines end.
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    mb.StopAllCoroutines();
                }
            foreach (Transform t in go.transform.children.ToArray())
                if (t.go.selfActive) Deactivate(t.go);
        }

        // ---- destruction ----

        internal static void DeferDestroy(Object obj)
        {
            if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.asset) { Debug.LogError("Destroying assets is not permitted: " + go.name); return; }
                if (go.activeInHierarchy) Deactivate(go);
                CallOnDestroy(go);
                if (go.destroyed) return;
                go.transform.Unlink();
                MarkDestroyed(go);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform is silently ignored here, whereas Unity logs an error
                // saying the Transform cannot be destroyed.
                if (c is Transform || c.go == null) return;
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    mb.StopAllCoroutines();
                    if (mb.awoken) CallNamed(mb, "OnDestroy");
                }
                c.go.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static void CallOnDestroy(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) CallNamed(mb, "OnDestroy");
            foreach (Transform t in go.transform.children.ToArray()) CallOnDestroy(t.go);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            }
            foreach (Transform t in go.transform.children) MarkDestroyed(t.go);
        }

        // ---- calls by name ----

        static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();

        // Instance methods of that name with at most one parameter, private ones of base classes too, most derived first.
        static MethodInfo[] Methods(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo[] found)) return found;
            List<MethodInfo> list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters) list.Add(m);
            return methods[(type, name)] = list.ToArray();
        }

        // With a value: a method taking it, else one taking nothing. Without: one taking nothing, else one taking a reference.
        internal static MethodInfo FindMethod(Type type, string name, object value)
        {
            MethodInfo none = null, one = null;
            foreach (MethodInfo m in Methods(type, name))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 0) { if (none == null) none = m; }
                else if (one == null && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) one = m;
            }
            return value != null ? one ?? none : none ?? one;
        }

        static object CallNamed(MonoBehaviour mb, string name)
        {
            MethodInfo[] ms = Methods(mb.GetType(), name);
            foreach (MethodInfo m in ms) if (m.GetParameters().Length == 0) return Call(m, mb, null);
            return null;
        }

        static object Call(MethodInfo m, object target, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException ex) { Report(ex.InnerException); return null; }
        }

        internal static object[] Args(MethodInfo m, object value) => m.GetParameters().Length == 0 ? null : new[] { value };

        // A script's exception is logged, as Unity does, and handed to the host; the frame goes on.
        public static Action<Exception> ScriptError;
        static void Report(Exception ex) { Debug.LogError(ex.ToString()); ScriptError?.Invoke(ex); }

        // The message to every script on go that has the method; true when one had it.
        internal static bool Deliver(GameObject go, string name, object value)
        {
            bool any = false;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                MethodInfo m = FindMethod(c.GetType(), name, value);
                if (m == null) continue;
                any = true;
                Call(m, c, Args(m, value));
            }
            return any;
        }
    }
}
