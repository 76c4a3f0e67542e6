// Stand-in for the Unity engine: Instantiate as a deep copy whose inner references point into the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Engine
    {
        static readonly Assembly stubs = typeof(Object).Assembly;

        internal static Object Instantiate(Object original)
        {
            GameObject src = original as GameObject ?? (original as Component)?.go;
            if (src == null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(src, null, map);
            foreach (KeyValuePair<object, object> p in new List<KeyValuePair<object, object>>(map))
                if (p.Key is Component c && !(c is Transform))
                {
                    CopyFields(c, p.Value, map);
                    if (c is Behaviour b) ((Behaviour)p.Value).enabledFlag = b.enabledFlag;
                }
            root.name = src.name + "(Clone)";
            root.transform.localPosition = src.transform.position;
            root.transform.localRotation = src.transform.rotation;
            roots.Add(root);
            if (root.activeInHierarchy) Activate(root);
            return (Object)map[original];
        }

        // New objects and new component instances (their field initialisers run), not yet awake.
        static GameObject CloneTree(GameObject s, Transform parent, Dictionary<object, object> map)
        {
            GameObject d = new GameObject(s.name, false) { selfActive = s.selfActive, tag = s.tag, layer = s.layer };
            map[s] = d;
            map[s.transform] = d.transform;
            d.transform.localPosition = s.transform.localPosition;
            d.transform.localRotation = s.transform.localRotation;
            d.transform.localScale = s.transform.localScale;
            if (parent != null) { d.transform.parentT = parent; parent.children.Add(d.transform); }
            foreach (Component c in s.components)
                if (!(c is Transform))
                {
                    Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                    Add(d, n);
                    map[c] = n;
                }
            foreach (Transform t in s.transform.children) CloneTree(t.go, d.transform, map);
            return d;
        }

        // Unity's serialised fields: public or [SerializeField], not [NonSerialized]; all fields of the stand-ins' own types.
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                bool all = t.Assembly == stubs;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!all && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (TryCopy(f.GetValue(src), map, out object v)) f.SetValue(dst, v);
                }
            }
        }

        static bool TryCopy(object value, Dictionary<object, object> map, out object result)
        {
            result = value;
            if (value == null || value is string) return true;
            if (value is Object o) { if (map.TryGetValue(o, out object m)) result = m; return true; }
            if (value is Delegate) return false;
            Type t = value.GetType();
            if (t.IsValueType) return true;
            // Here a null field stays null, and a plain object reached through two fields or
            // through a cycle gets one shared copy through map. Unity's serializer instead fills
            // null serializable fields with new instances and gives each field its own copy.
            if (map.TryGetValue(value, out result)) return true;
            if (value is Array a)
            {
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                map[value] = result = n;
                for (int i = 0; i < a.Length; i++) if (TryCopy(a.GetValue(i), map, out object v)) n.SetValue(v, i);
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList n = (IList)Activator.CreateInstance(t);
                map[value] = result = n;
                foreach (object item in (IList)value) n.Add(TryCopy(item, map, out object v) ? v : null);
                return true;
            }
            bool plain = t.Assembly == stubs ? t.Namespace != "UnityEngine"
                : (t.Attributes & TypeAttributes.Serializable) != 0 && !(t.Namespace ?? "").StartsWith("System");
            if (!plain || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null) { result = null; return false; }
            result = Activator.CreateInstance(t, true);
            map[value] = result;
            CopyFields(value, result, map);
            return true;
        }
    }
}
