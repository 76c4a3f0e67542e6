// Console host: does Unity's part (loads the scenes the code asks for, runs frames, turns typed commands into taps and touches, prints the screen).
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

public static class Program
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static void Main()
    {
        Console.OutputEncoding = new UTF8Encoding(false);
        // Script exceptions reported by the engine and the scene loads it is asked for both come
        // back into this host, so they print in the same format as command failures.
        Engine.ScriptError = ScriptError;
        Engine.LevelLoader = LoadLevel;
        MobileNative.OnCall += (type, value) => Console.WriteLine("native " + type + " " + value);
        // The Title scene is loaded before any command is read. If that fails, the failure is
        // printed and the loop still starts.
        Guard(() => LoadLevel("Title"));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Empty entries are dropped, so "wait   1" still gives two tokens, and a blank line
            // gives none and is skipped.
            string[] a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) continue;
            if (a[0] == "quit") break;
            // Guard runs the lambda at once, so the captured line is still this iteration's text.
            // A failing command is printed and the loop goes on.
            Guard(() => Command(a, line.Trim()));
        }
    }

    static void LoadLevel(string name)
    {
        string file = Path.Combine(AppContext.BaseDirectory, "Scenes", name + ".txt");
        Console.WriteLine("scene " + name);
        // With no file, the scene is not loaded at all.
        if (!File.Exists(file)) { Console.WriteLine("no scene file " + name); return; }
        Engine.LoadScene(File.ReadAllText(file));
    }

    static void Command(string[] a, string line)
    {
        switch (a[0])
        {
            // The when clauses check the token count. A known word with the wrong count falls to
            // default and is reported as unknown, for example "wait" alone.
            case "click" when a.Length > 1:
                // Substring(6) drops "click " from the trimmed line, so inner spaces survive:
                // "click Menu/Start Button" gives "Menu/Start Button".
                Click(line.Substring(6).Trim());
                break;
            case "wait" when a.Length == 2:
                Frames(FramesFor(a[1]));
                break;
            case "touch" when a.Length == 4:
                // The arguments are screen x, screen y and a hold time in seconds.
                Touch(new Vector2(Num(a[1]), Num(a[2])), FramesFor(a[3]));
                break;
            case "show" when a.Length == 1:
                foreach (GameObject root in Engine.Roots) Show(root.transform, root.name);
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
    }

    /// <summary>
    /// Bad input throws a FormatException, which Guard prints.
    /// </summary>
    static float Num(string s) => float.Parse(s, NumberStyles.Float, Inv);

    // Frames that cover the given time on the fixed frame step.
    static int FramesFor(string seconds) => Math.Max(1, (int)Math.Ceiling(Num(seconds) / Engine.FrameTime - 1e-4));

    static void Frames(int n)
    {
        for (int i = 0; i < n; i++) Engine.Step();
    }

    static void Click(string path)
    {
        // Only the first slash splits: "Menu/Buttons/Play" becomes "Menu" and "Buttons/Play".
        string[] parts = path.Split('/', 2);
        GameObject go = GameObject.Find(parts[0]);
        // Unity's GameObject.Find returns only active objects. On a miss, the roots are searched
        // including inactive objects, and ?? keeps the first match.
        foreach (GameObject root in Engine.Roots) go = go ?? Named(root.transform, parts[0]);
        if (go != null && parts.Length > 1)
        {
            // The rest is resolved as a path relative to the found object.
            Transform t = go.transform.Find(parts[1]);
            go = t != null ? t.gameObject : null;
        }
        if (go == null) { Console.WriteLine("no object " + path); return; }
        if (!go.activeInHierarchy) { Console.WriteLine("inactive " + path); return; }
        Collider c = go.GetComponent<Collider>();
        Collider2D c2 = go.GetComponent<Collider2D>();
        if ((c != null && !c.enabled) || (c2 != null && !c2.enabled)) { Console.WriteLine("disabled " + path); return; }
        Camera cam = Camera.main;
        // Without a main camera the tap lands at (360, 640).
        Vector3 sp = cam != null ? cam.WorldToScreenPoint(go.transform.position) : new Vector3(360, 640, 0);
        SetTouch(go, new Vector2(sp.x, sp.y));
        Tap(go, true, true);
        Engine.Step();   // a tap takes a frame
    }

    // The first object of that name, active or not, so that an inactive one is refused by name.
    static GameObject Named(Transform t, string name)
    {
        if (t.name == name) return t.gameObject;
        foreach (Transform child in t)
        {
            GameObject found = Named(child, name);
            if (found != null) return found;
        }
        return null;
    }

    static void SetTouch(GameObject go, Vector2 pos)
    {
        // NGUI's current camera, touch and hovered object are set before any message is sent, so
        // handlers that read UICamera see this tap.
        UICamera.currentCamera = Camera.main;
        UICamera.currentTouch = new UICamera.MouseOrTouch { pos = pos };
        UICamera.hoveredObject = go;
    }

    // OnPress(true) on press; OnPress(false) then OnClick on release, as NGUI delivers a tap.
    // A script's exception is reported by the engine, and the other messages still go.
    static void Tap(GameObject go, bool press, bool release)
    {
        if (go == null) return;
        if (press) go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        if (!release) return;
        go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
    }

    // Held for the given frames (at least two): Began, Stationary..., Ended on the last.
    static void Touch(Vector2 pos, int frames)
    {
        // FramesFor gives at least 1, so this raises short holds to 2. Began and Ended then land
        // on separate frames.
        frames = Math.Max(2, frames);
        GameObject go = null;
        Camera cam = Camera.main;
        RaycastHit hit;
        // A target is found only by a 3D raycast. With no hit, go stays null, Tap does nothing,
        // but Engine.Touches still carries the touch.
        if (cam != null && Physics.Raycast(cam.ScreenPointToRay(pos), out hit)) go = hit.collider.gameObject;
        for (int i = 0; i < frames; i++)
        {
            // For frames = 3 the phases are Began, Stationary, Ended.
            TouchPhase phase = i == 0 ? TouchPhase.Began : i == frames - 1 ? TouchPhase.Ended : TouchPhase.Stationary;
            // Clearing on each frame keeps exactly one touch. Clearing after the loop keeps it
            // from lingering.
            Engine.Touches.Clear();
            Engine.Touches.Add(new Touch { fingerId = 0, position = pos, phase = phase });
            SetTouch(go, pos);
            if (i == 0) Tap(go, true, false);
            if (i == frames - 1) Tap(go, false, true);
            Engine.Step();
        }
        Engine.Touches.Clear();
    }

    static void Show(Transform t, string path)
    {
        // An inactive object hides its whole subtree.
        if (!t.gameObject.activeInHierarchy) return;
        // Line breaks are escaped so each label prints on one output line.
        foreach (UILabel label in t.GetComponents<UILabel>())
            if (label.enabled) Console.WriteLine(path + ": " + (label.text ?? "").Replace("\r\n", "\\n").Replace("\n", "\\n"));
        foreach (Transform child in t) Show(child, path + "/" + child.name);
    }

    // A failure in a command is printed and the host goes on.
    static void Guard(Action act)
    {
        try { act(); }
        catch (Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            // Reflection wraps a thrown exception in TargetInvocationException, and the loop above
            // unwraps it. The real exception is then reported as the engine reports script errors.
            ScriptError(e);
        }
    }

    // One line: type, message and the top frame in the game's scripts.
    static void ScriptError(Exception e)
    {
        string where = "";
        foreach (StackFrame f in new StackTrace(e, true).GetFrames())
        {
            MethodBase m = f.GetMethod();
            // Only frames in the assembly that declares Splash count. An exception raised only in
            // host or engine code prints no location.
            if (m?.DeclaringType?.Assembly != typeof(Splash).Assembly) continue;
            where = " at " + m.DeclaringType.FullName + "." + m.Name + (f.GetFileName() == null ? "" : " (" + Path.GetFileName(f.GetFileName()) + ":" + f.GetFileLineNumber() + ")");
            break;
        }
        Console.WriteLine("error " + e.GetType().Name + ": " + e.Message + where);
    }
}
