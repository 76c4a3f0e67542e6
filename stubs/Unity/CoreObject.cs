// Stand-in for the Unity engine: Object (null semantics, Instantiate, Destroy, Find), Component, Behaviour, attributes, TextAsset, Debug.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type type;
        /// <summary>
        /// Only one required type can be given per attribute here, while Unity's RequireComponent
        /// also has constructors taking two and three types.
        /// </summary>
        public RequireComponent(Type type) { this.type = type; }
    }

    public class Object
    {
        string objName;
        internal bool destroyed;

        public string name
        {
            get { return this is Component c ? c.go?.name : objName; }
            set { if (this is Component c) { if (c.go != null) c.go.name = value; } else objName = value; }
        }

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o) || (o == null && destroyed);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static Object Instantiate(Object original) => Engine.Instantiate(original);
        public static void Destroy(Object obj) { if (!IsNull(obj)) Engine.DeferDestroy(obj); }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Engine.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.go;
            // Any object is marked here, child objects included, whereas Unity applies
            // DontDestroyOnLoad only to root objects and warns for the others.
            if (go != null) go.keep = true;
        }

        // Scene objects only (no assets), on active objects, as Unity's.
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject root in Engine.roots) Collect(root, type, found);
            Array arr = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
            return (Object[])arr;
        }

        static void Collect(GameObject g, Type type, List<Object> found)
        {
            if (!g.activeInHierarchy) return;
            if (type.IsInstanceOfType(g)) found.Add(g);
            foreach (Component c in g.components) if (type.IsInstanceOfType(c)) found.Add(c);
            foreach (Transform t in g.transform.children) Collect(t.go, type, found);
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public Renderer renderer => go.GetComponent<Renderer>();
        public Camera camera => go.GetComponent<Camera>();

        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        // OnEnable/OnDisable follow only while the object is active and the script has had its Awake.
        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                // On a destroyed script the flag is still changed and nothing is reported, whereas
                // Unity throws a MissingReferenceException for a destroyed component.
                if (!(this is MonoBehaviour mb) || destroyed || go == null || !mb.awoken || !go.activeInHierarchy) return;
                if (value) Engine.Enable(mb); else Engine.Disable(mb);
            }
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
        public override string ToString() => text;
    }

    public static class Debug
    {
        /// <summary>
        /// All three levels go to standard error as plain text, with none of the stack trace or
        /// context object that Unity's console keeps.
        /// </summary>
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }
}
