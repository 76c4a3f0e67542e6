// Stand-in for the Unity engine: the object text form (scenes and prefabs) and Resources.Load.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path) => Load(path, typeof(Object));

        // Prefabs from Prefabs/NAME.txt, text files as TextAsset, sounds and pictures as blank placeholders.
        public static Object Load(string path, Type type)
        {
            bool prefab = type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
            string key = (prefab ? "prefab:" : type == typeof(TextAsset) ? "text:" : type.FullName + ":") + path;
            if (!cache.TryGetValue(key, out Object found))
            {
                // For any type other than prefabs and text, no file is looked for, so a blank
                // placeholder is made even when nothing exists at the path, where Unity returns
                // null.
                string file = prefab || type == typeof(TextAsset) ? FindFile(path) : null;
                string text = file == null ? null : File.ReadAllText(file);
                // A .txt file whose first real line starts with "object " comes back as a prefab
                // even from Load(path) without a type, where Unity gives a TextAsset. Any other
                // file found under such an untyped load is read as text and returned as a
                // TextAsset, a picture or sound included.
                if (text != null && prefab && file.EndsWith(".txt") && IsObjectText(text))
                    found = Engine.ParseObjects(text, true)[0];
                else if (text != null && (type == typeof(TextAsset) || type == typeof(Object)))
                    found = new TextAsset { name = Path.GetFileName(path), text = text };
                else if (!prefab && type != typeof(TextAsset) && !type.IsAbstract)
                    found = Engine.Blank(type, Path.GetFileName(path));
                if (found != null) cache[key] = found;
            }
            if (found is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return type.IsInstanceOfType(found) ? found : null;
        }

        // Assets live until Engine.Reset; nothing is held that could be freed.
        public static void UnloadUnusedAssets() { }

        static bool IsObjectText(string text)
        {
            foreach (string line in text.Split('\n'))
            {
                string s = line.Trim();
                if (s.Length > 0 && s[0] != '#') return s.StartsWith("object ");
            }
            return false;
        }

        // path.* under the resources folder, letters' case ignored as Unity does.
        static string FindFile(string path)
        {
            // Only this one folder is searched, while Unity merges every folder named Resources in
            // the project.
            string dir = Engine.ResourcesPath;
            string[] parts = path.Split('/');
            for (int i = 0; i < parts.Length; i++)
            {
                if (!Directory.Exists(dir)) return null;
                string match = null;
                List<string> entries = new List<string>(i < parts.Length - 1 ? Directory.GetDirectories(dir) : Directory.GetFiles(dir));
                entries.Sort(StringComparer.Ordinal);
                foreach (string e in entries)
                {
                    string n = Path.GetFileName(e);
                    if (i == parts.Length - 1) n = Path.GetFileNameWithoutExtension(n);
                    if (string.Equals(n, parts[i], StringComparison.OrdinalIgnoreCase) && (match == null || n == parts[i])) match = e;
                }
                if (match == null) return null;
                dir = match;
            }
            return dir;
        }
    }

    public static partial class Engine
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static bool scanned;

        // Parses the object text into live scene objects, sets their fields, then wakes the active ones.
        public static List<GameObject> LoadScene(string objectText) => ParseObjects(objectText, false);

        public static List<GameObject> ParseObjects(string objectText, bool asAsset)
        {
            List<GameObject> tops = new List<GameObject>();
            List<(Component comp, string field, string value, int line)> sets = new List<(Component, string, string, int)>();
            List<(int indent, GameObject go, Component comp)> stack = new List<(int, GameObject, Component)>();
            string[] lines = objectText.Replace("\r", "").Split('\n');
            for (int n = 0; n < lines.Length; n++)
            {
                string raw = lines[n].Replace("\t", "  ");
                string s = raw.TrimStart();
                if (s.Length == 0 || s[0] == '#') continue;
                int indent = raw.Length - s.Length;
                while (stack.Count > 0 && stack[stack.Count - 1].indent >= indent) stack.RemoveAt(stack.Count - 1);
                var top = stack.Count > 0 ? stack[stack.Count - 1] : default;
                if (top.comp != null)
                {
                    int eq = s.IndexOf('=');
                    if (eq < 0) throw Error(n, "expected `field = value`");
                    string v = s.Substring(eq + 1);
                    sets.Add((top.comp, s.Substring(0, eq).Trim(), v.StartsWith(" ") ? v.Substring(1) : v, n));
                    continue;
                }
                int sp = s.IndexOf(' ');
                string word = sp < 0 ? s : s.Substring(0, sp);
                string rest = sp < 0 ? "" : s.Substring(sp + 1);
                int hash = rest.IndexOf(" #");
                rest = (hash >= 0 ? rest.Substring(0, hash) : rest.StartsWith("#") ? "" : rest).Trim();
                if (word == "object")
                {
                    string name = rest;
                    List<string> flags = new List<string>();
                    if (rest.StartsWith("\""))
                    {
                        int close = rest.IndexOf('"', 1);
                        name = rest.Substring(1, close - 1);
                        flags.AddRange(rest.Substring(close + 1).Split(' ', StringSplitOptions.RemoveEmptyEntries));
                    }
                    else
                    {
                        string[] ws = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        if (ws.Length == 0) throw Error(n, "object without a name");
                        name = ws[0];
                        for (int i = 1; i < ws.Length; i++) flags.Add(ws[i]);
                    }
                    GameObject go = new GameObject(name, asAsset) { selfActive = !flags.Contains("inactive"), keep = flags.Contains("dontdestroy") };
                    if (top.go != null) { go.transform.parentT = top.go.transform; top.go.transform.children.Add(go.transform); }
                    else { tops.Add(go); if (!asAsset) roots.Add(go); }
                    stack.Add((indent, go, null));
                    continue;
                }
                if (top.go == null) throw Error(n, "`" + word + "` outside an object");
                Transform tr = top.go.transform;
                switch (word)
                {
                    case "component": stack.Add((indent, top.go, Attach(top.go, FindType(rest) ?? throw Error(n, "unknown component " + rest)))); break;
                    case "pos": tr.localPosition = (Vector3)Convert(rest, typeof(Vector3), tops, n); break;
                    case "scale": tr.localScale = (Vector3)Convert(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length == 2 ? rest + " 1" : rest, typeof(Vector3), tops, n); break;
                    case "rot": tr.localEulerAngles = (Vector3)Convert(rest, typeof(Vector3), tops, n); break;
                    case "layer": top.go.layer = int.Parse(rest, CultureInfo.InvariantCulture); break;
                    case "tag": top.go.tag = rest; break;
                    default: throw Error(n, "unknown line `" + s + "`");
                }
            }
            foreach (var set in sets)
            {
                try { SetMember(set.comp, set.field, set.value, tops, set.line); }
                catch (Exception ex) when (!(ex is FormatException && ex.Message.StartsWith("object text"))) { throw Error(set.line, set.field + ": " + ex.Message); }
            }
            if (!asAsset) foreach (GameObject go in tops) if (go.activeInHierarchy) Activate(go);
            return tops;
        }

        static FormatException Error(int line, string message) => new FormatException("object text, line " + (line + 1) + ": " + message);

        // A component type by name: global namespace or UnityEngine, in any of the program's assemblies.
        static Type FindType(string name)
        {
            if (types.TryGetValue(name, out Type found)) return found;
            for (int pass = 0; pass < 2 && found == null; pass++)
            {
                if (pass == 1) LoadAppAssemblies();
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type t = a.GetType(name) ?? a.GetType("UnityEngine." + name);
                    if (t != null && typeof(Component).IsAssignableFrom(t)) { found = t; break; }
                }
            }
            if (found != null) types[name] = found;
            return found;
        }

        // The game's assembly may not be loaded yet when the host's first scene names its scripts.
        static void LoadAppAssemblies()
        {
            if (scanned) return;
            scanned = true;
            HashSet<string> loaded = new HashSet<string>();
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) loaded.Add(a.GetName().Name);
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                string n = Path.GetFileNameWithoutExtension(file);
                if (loaded.Contains(n) || n.StartsWith("System.") || n.StartsWith("Microsoft.") || n.StartsWith("xunit") || n.StartsWith("testhost")) continue;
                try { Assembly.Load(new AssemblyName(n)); } catch (Exception) { }
            }
        }

        static void SetMember(Component comp, string name, string value, List<GameObject> tops, int line)
        {
            for (Type t = comp.GetType(); t != null; t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                // Every field is filled, private ones without SerializeField included, and
                // writable properties too through their setters, whereas Unity's serializer fills
                // only public or SerializeField fields and never calls property setters.
                FieldInfo f = t.GetField(name, flags);
                if (f != null) { f.SetValue(comp, Convert(value, f.FieldType, tops, line)); return; }
                PropertyInfo p = t.GetProperty(name, flags);
                if (p != null && p.CanWrite) { p.SetValue(comp, Convert(value, p.PropertyType, tops, line)); return; }
            }
            throw Error(line, comp.GetType().Name + " has no field or property " + name);
        }

        static object Convert(string s, Type t, List<GameObject> tops, int line)
        {
            if (s == "null") return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return s.Replace("\\n", "\n");
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
                return ConvertList(s.Trim(), t, tops, line);
            s = s.Trim();
            if (s.StartsWith("@")) return Reference(s.Substring(1), t, tops, line);
            if (s == "blank") return Blank(t, "blank");
            if (s.StartsWith("res:"))
            {
                Object o = Resources.Load(s.Substring(4), typeof(Object).IsAssignableFrom(t) ? t : typeof(Object));
                return o ?? throw Error(line, "no resource " + s);
            }
            if (t == typeof(bool)) return bool.Parse(s);
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t.IsPrimitive || t == typeof(decimal)) return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
            string[] parts = s.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            foreach (ConstructorInfo c in t.GetConstructors())
            {
                ParameterInfo[] ps = c.GetParameters();
                if (ps.Length != parts.Length || !Array.TrueForAll(ps, p => p.ParameterType.IsPrimitive)) continue;
                object[] args = new object[ps.Length];
                for (int i = 0; i < ps.Length; i++) args[i] = Convert(parts[i], ps[i].ParameterType, tops, line);
                return c.Invoke(args);
            }
            // Otherwise the public fields in order, as many as given (Vector3 from `x y`, Color from `r g b`).
            object v = Activator.CreateInstance(t);
            FieldInfo[] fs = t.GetFields(BindingFlags.Instance | BindingFlags.Public);
            if (parts.Length > fs.Length) throw Error(line, "too many values for " + t.Name);
            for (int i = 0; i < parts.Length; i++) fs[i].SetValue(v, Convert(parts[i], fs[i].FieldType, tops, line));
            return v;
        }

        static object ConvertList(string s, Type t, List<GameObject> tops, int line)
        {
            if (!s.StartsWith("[") || !s.EndsWith("]")) throw Error(line, "a list is written [a | b]");
            Type elem = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
            List<object> items = new List<object>();
            string inner = s.Substring(1, s.Length - 2).Trim();
            if (inner.Length > 0)
                foreach (string raw in inner.Split(" | "))
                {
                    string item = raw.Trim();
                    int star = item.LastIndexOf('*'), count = 1;
                    if (elem != typeof(string) && star > 0 && int.TryParse(item.Substring(star + 1), out int n)) { count = n; item = item.Substring(0, star); }
                    for (int i = 0; i < count; i++) items.Add(Convert(item, elem, tops, line));
                }
            if (t.IsArray)
            {
                Array a = Array.CreateInstance(elem, items.Count);
                for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                return a;
            }
            IList list = (IList)Activator.CreateInstance(t);
            foreach (object o in items) list.Add(o);
            return list;
        }

        // @Top/Child/...: a top-level object of this text, then down by Transform.Find.
        static object Reference(string path, Type t, List<GameObject> tops, int line)
        {
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            GameObject top = tops.Find(g => g.name == first);
            Transform tr = top == null ? null : slash < 0 ? top.transform : top.transform.Find(path.Substring(slash + 1));
            if (tr == null) throw Error(line, "no object @" + path);
            if (t.IsAssignableFrom(typeof(GameObject))) return tr.go;
            if (typeof(Component).IsAssignableFrom(t)) return tr.go.GetComponent(t) ?? throw Error(line, "no " + t.Name + " on @" + path);
            throw Error(line, "a reference can't fill a " + t.Name);
        }

        // A placeholder asset of the type (Sprite, Texture2D, AudioClip...), made with the fewest constructor arguments.
        internal static Object Blank(Type t, string name)
        {
            if (!typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)) throw new ArgumentException("no blank " + t.Name);
            ConstructorInfo best = null;
            foreach (ConstructorInfo c in t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (best == null || c.GetParameters().Length < best.GetParameters().Length) best = c;
            ParameterInfo[] ps = best.GetParameters();
            object[] args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
                args[i] = ps[i].ParameterType == typeof(int) ? 1 : ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null;
            Object o = (Object)best.Invoke(args);
            o.name = name;
            return o;
        }
    }
}
