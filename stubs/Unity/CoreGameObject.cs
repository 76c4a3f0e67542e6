// Stand-in for the Unity engine: GameObject (components, active state, Find, SendMessage/BroadcastMessage).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool selfActive = true, asset, keep;
        readonly Transform tr;

        public GameObject(string name) : this(name, false) { Engine.roots.Add(this); }

        // Not yet in the scene's roots: the parser and Instantiate place it themselves.
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            this.asset = asset;
            tr = new Transform();
            tr.go = this;
            components.Add(tr);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is taken as a tag here, while Unity reports an error for a tag that is not
        /// defined in its tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is kept as the layer here, while Unity accepts only 0 to 31 and logs an error
        /// for other values.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf => selfActive;
        public bool activeInHierarchy => !destroyed && selfActive && (tr.parentT == null || tr.parentT.go.activeInHierarchy);

        public void SetActive(bool value)
        {
            // A destroyed object ignores SetActive silently here, whereas Unity throws a
            // MissingReferenceException when a destroyed GameObject is used.
            if (selfActive == value || destroyed) return;
            bool before = activeInHierarchy;
            selfActive = value;
            if (asset || before == activeInHierarchy) return;
            if (value) Engine.Activate(this); else Engine.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            Component c = Engine.Attach(this, type);
            if (!asset && activeInHierarchy && c is MonoBehaviour mb) Engine.Wake(mb);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components) if (c is T t) list.Add(t);
            return list.ToArray();
        }

        // Depth first, this object first; inactive objects only when asked.
        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)FindInChildren(typeof(T), includeInactive);
        Component FindInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            Component c = GetComponent(type);
            if (c != null) return c;
            foreach (Transform t in tr.children)
                if ((c = t.go.FindInChildren(type, includeInactive)) != null) return c;
            return null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }
        void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components) if (c is T t) list.Add(t);
            foreach (Transform t in tr.children) t.go.CollectInChildren(list, includeInactive);
        }

        // Active objects only; a path ("a/b/c") starts at any active object named "a" ("/a/b" at a root).
        public static GameObject Find(string name)
        {
            bool rootOnly = name.StartsWith("/");
            if (rootOnly) name = name.Substring(1);
            int slash = name.IndexOf('/');
            string first = slash < 0 ? name : name.Substring(0, slash);
            foreach (GameObject root in Engine.roots)
            {
                GameObject g = FindIn(root, first, slash < 0 ? null : name.Substring(slash + 1), rootOnly);
                if (g != null) return g;
            }
            return null;
        }
        static GameObject FindIn(GameObject g, string first, string rest, bool rootOnly)
        {
            if (!g.activeInHierarchy) return null;
            if (g.name == first)
            {
                Transform t = rest == null ? g.tr : g.tr.Find(rest);
                if (t != null && t.go.activeInHierarchy) return t.go;
            }
            if (rootOnly) return null;
            foreach (Transform c in g.tr.children)
            {
                GameObject f = FindIn(c.go, first, rest, false);
                if (f != null) return f;
            }
            return null;
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!activeInHierarchy) return;
            Receivers(Engine.Deliver(this, methodName, value), methodName, options);
        }
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!activeInHierarchy) return;
            bool any = false;
            foreach (Transform t in GetComponentsInChildren<Transform>()) if (t.go.activeInHierarchy) any |= Engine.Deliver(t.go, methodName, value);
            Receivers(any, methodName, options);
        }
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);

        static void Receivers(bool any, string methodName, SendMessageOptions options)
        {
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
