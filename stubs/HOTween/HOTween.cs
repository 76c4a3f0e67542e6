// Stand-in for HOTween: runs tweens of named fields/properties on the game clock through one Engine updater.
using System;
using System.Collections.Generic;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween
{
    /// <summary>
    /// This enum holds only seven of HOTween's ease types. The Sine, Cubic, Quint, Expo and Elastic
    /// curves are absent, and so are most InOut variants.
    /// </summary>
    public enum EaseType { Linear, EaseInQuad, EaseOutQuad, EaseInCirc, EaseOutQuart, EaseOutBack, EaseOutBounce }

    public enum PathType { Linear }

    public delegate void TweenCallback();

    public static class HOTween
    {
        static readonly List<Tweener> tweens = new List<Tweener>();
        static readonly Action updater = Update;

        public static Tweener To(object target, float duration, TweenParms parms)
        {
            var tw = new Tweener(target, duration, parms);
            tweens.Add(tw);
            if (!Engine.Updaters.Contains(updater)) Engine.Updaters.Add(updater);
            return tw;
        }

        // Kills the given Tweener, or every tween of the given target.
        public static void Kill(object target)
        {
            // Nothing is returned here, whereas HOTween's Kill returns how many tweens it killed.
            foreach (Tweener tw in tweens)
                if (ReferenceEquals(tw, target) || ReferenceEquals(tw.target, target)) tw.killed = true;
            tweens.RemoveAll(tw => tw.killed);
        }

        public static bool IsTweening(object target)
        {
            return tweens.Exists(tw => !tw.killed && ReferenceEquals(tw.target, target));
        }

        static void Update()
        {
            float dt = Time.deltaTime;
            foreach (Tweener tw in tweens.ToArray())
            {
                if (tw.killed) continue;
                if (tw.target is UnityEngine.Object uo && uo == null) { tw.killed = true; continue; }
                bool done;
                try { done = tw.Step(dt); }
                catch { tw.killed = true; throw; }
                if (!done) continue;
                tw.killed = true;
                if (tw.parms.onComplete != null) tw.parms.onComplete();
            }
            tweens.RemoveAll(tw => tw.killed);
        }
    }

    public class Tweener
    {
        internal readonly object target;
        internal readonly TweenParms parms;
        internal bool killed;
        readonly float duration;
        float elapsed;
        List<PropTween> props;

        internal Tweener(object target, float duration, TweenParms parms)
        {
            this.target = target;
            this.duration = duration;
            this.parms = parms;
        }

        // Advances by dt; start values are read when the delay is over. Returns true once every loop is done.
        internal bool Step(float dt)
        {
            elapsed += dt;
            if (elapsed < parms.delay) return false;
            if (props == null)
            {
                props = new List<PropTween>();
                foreach (TweenParms.PropDef d in parms.props) props.Add(new PropTween(target, d.name, d.value, d.relative));
            }
            float t = elapsed - parms.delay;
            // A loops value of -1 plays forever in HOTween but plays once here, because
            // Math.Max(1, loops) turns it into 1.
            bool done = duration <= 0f || t >= duration * Math.Max(1, parms.loops);
            float e = done ? 1f : Easing.Apply(parms.ease, (t % duration) / duration);
            foreach (PropTween p in props) p.Apply(e, done);
            return done;
        }
    }

    public class TweenParms
    {
        internal struct PropDef { public string name; public object value; public bool relative; }

        internal readonly List<PropDef> props = new List<PropDef>();
        internal EaseType ease = EaseType.EaseOutQuad;
        internal float delay;
        internal int loops = 1;
        internal TweenCallback onComplete;

        public TweenParms Prop(string propName, object endValue) { return Prop(propName, endValue, false); }

        public TweenParms Prop(string propName, object endValue, bool isRelative)
        {
            props.Add(new PropDef { name = propName, value = endValue, relative = isRelative });
            return this;
        }

        public TweenParms Ease(EaseType easeType) { ease = easeType; return this; }

        public TweenParms Delay(float seconds) { delay = seconds; return this; }

        /// <summary>
        /// Only the count is kept: HOTween's overload that takes a LoopType such as Yoyo is absent,
        /// so every loop restarts from the start value.
        /// </summary>
        public TweenParms Loops(int count) { loops = count; return this; }

        public TweenParms OnComplete(TweenCallback function) { onComplete = function; return this; }

        public TweenParms OnComplete(GameObject sendMessageTarget, string methodName, object value, SendMessageOptions options)
        {
            onComplete = () => { if (sendMessageTarget != null) sendMessageTarget.SendMessage(methodName, value, options); };
            return this;
        }
    }
}
