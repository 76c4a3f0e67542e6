// Stand-in for the Unity engine: MonoBehaviour (coroutines, Invoke), Coroutine and WaitForSeconds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal double waitUntil;
        internal Coroutine waitFor;
        internal int frame;
    }

    public class MonoBehaviour : Behaviour
    {
        // awoken: Awake ran; on: OnEnable ran without a later OnDisable; started: Start ran.
        internal bool awoken, on, started, startQueued;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo m = Engine.FindMethod(GetType(), methodName, value);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return Engine.StartCoroutine(this, (IEnumerator)m.Invoke(this, Engine.Args(m, value)), methodName);
        }

        public void StopCoroutine(string methodName) => Engine.StopCoroutines(c => c.owner == this && c.methodName == methodName);
        public void StopAllCoroutines() => Engine.StopCoroutines(c => c.owner == this);

        public void Invoke(string methodName, float time) => Engine.invokes.Add(new Engine.Invocation(this, methodName, time));
        public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.owner == this && i.methodName == methodName);
        public bool IsInvoking(string methodName) => Engine.invokes.Exists(i => i.owner == this && i.methodName == methodName);
    }

    public static partial class Engine
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        const double Eps = 1e-6;

        internal sealed class Invocation
        {
            internal readonly MonoBehaviour owner;
            internal readonly string methodName;
            internal readonly double due;
            internal Invocation(MonoBehaviour owner, string methodName, float delay)
            {
                this.owner = owner;
                this.methodName = methodName;
                due = time + delay;
            }
        }

        // Runs at once up to the first yield, as Unity does; refused on an inactive object.
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (mb.destroyed || mb.go.asset || !mb.go.activeInHierarchy)
            {
                // Unity logs this refusal as an error, not as a warning.
                Debug.LogWarning("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = mb, methodName = methodName };
            co.stack.Push(routine);
            coroutines.Add(co);
            Resume(co);
            return co;
        }

        internal static void StopCoroutines(Predicate<Coroutine> which)
        {
            foreach (Coroutine c in coroutines) if (which(c)) c.done = true;
        }

        static void Resume(Coroutine co)
        {
            co.frame = frame;
            co.waitUntil = 0;
            while (!co.done)
            {
                IEnumerator e = co.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { co.done = true; Report(ex); return; }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                object y = e.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (y is WaitForSeconds w) co.waitUntil = time + w.seconds;
                else if (y is Coroutine c && !c.done) co.waitFor = c;
                return;
            }
        }

        // After Update: every coroutine not run yet this frame whose wait is over.
        static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.frame == frame) continue;
                if (co.owner.destroyed) { co.done = true; continue; }
                if (co.waitFor != null) { if (!co.waitFor.done) continue; co.waitFor = null; }
                if (time + Eps < co.waitUntil) continue;
                Resume(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // Due invokes in time order; they go on while the script is disabled or its object inactive.
        static void RunInvokes()
        {
            List<Invocation> due = invokes.FindAll(i => i.due <= time + Eps);
            due.Sort((a, b) => a.due.CompareTo(b.due));
            foreach (Invocation i in due)
            {
                if (!invokes.Remove(i) || i.owner.destroyed) continue;
                MethodInfo m = FindMethod(i.owner.GetType(), i.methodName, null);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.methodName + " couldn't be called."); continue; }
                Call(m, i.owner, Args(m, null));
            }
        }
    }
}
