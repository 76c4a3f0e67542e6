// Stand-in for HOTween's internals: easing curves and the tweening of one named member (float, Vector2/3, Color, rotation, path).
using System;
using System.Reflection;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

namespace Holoville.HOTween.Core
{
    public static class Easing
    {
        public static float Apply(EaseType ease, float t)
        {
            switch (ease)
            {
                case EaseType.EaseInQuad: return t * t;
                case EaseType.EaseOutQuad: return t * (2f - t);
                case EaseType.EaseInCirc: return 1f - (float)Math.Sqrt(1f - t * t);
                case EaseType.EaseOutQuart: { float u = 1f - t; return 1f - u * u * u * u; }
                case EaseType.EaseOutBack: { float u = t - 1f; return u * u * (2.70158f * u + 1.70158f) + 1f; }
                case EaseType.EaseOutBounce:
                    if (t < 1f / 2.75f) return 7.5625f * t * t;
                    if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
                default: return t;
            }
        }
    }

    // One member of the target, from its value when the tween starts to the end value (or start + value when relative).
    public class PropTween
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
        readonly object target;
        readonly PropertyInfo prop;
        readonly FieldInfo field;
        readonly bool rotation;
        readonly TweenPlugin plugin;
        readonly object from, to;

        public PropTween(object target, string name, object value, bool relative)
        {
            this.target = target;
            Type type = target.GetType();
            prop = type.GetProperty(name, Flags);
            if (prop == null) field = type.GetField(name, Flags);
            if (prop == null && field == null) throw new ArgumentException("HOTween: " + type.Name + " has no member " + name);
            Type mt = prop != null ? prop.PropertyType : field.FieldType;
            object cur = prop != null ? prop.GetValue(target) : field.GetValue(target);
            rotation = mt == typeof(Quaternion);
            if (rotation) cur = ((Quaternion)cur).eulerAngles;
            plugin = value as TweenPlugin;
            from = cur;
            if (plugin != null) { plugin.Begin(cur); return; }
            if (cur is float) value = Convert.ToSingle(value);
            to = relative ? Add(cur, value) : value;
        }

        /// <summary>
        /// Only float, Vector2, Vector3 and Color members, plus Quaternion as Euler angles, can be
        /// tweened here, and any other type throws NotSupportedException. HOTween has plugins for
        /// more types, such as int, Rect and string.
        /// </summary>
        static object Add(object a, object b)
        {
            if (a is float) return (float)a + (float)b;
            if (a is Vector2) return (Vector2)a + (Vector2)b;
            if (a is Vector3) return (Vector3)a + (Vector3)b;
            if (a is Color) return (Color)a + (Color)b;
            throw new NotSupportedException("HOTween: cannot tween " + a.GetType().Name);
        }

        static object Lerp(object a, object b, float e)
        {
            if (a is float) return (float)a + ((float)b - (float)a) * e;
            if (a is Vector2) return (Vector2)a + ((Vector2)b - (Vector2)a) * e;
            if (a is Vector3) return (Vector3)a + ((Vector3)b - (Vector3)a) * e;
            if (a is Color) return (Color)a + ((Color)b - (Color)a) * e;
            throw new NotSupportedException("HOTween: cannot tween " + a.GetType().Name);
        }

        public void Apply(float e, bool end)
        {
            object v = plugin != null ? plugin.Evaluate(end ? 1f : e) : end ? to : Lerp(from, to, e);
            if (rotation) v = Quaternion.Euler((Vector3)v);
            if (prop != null) prop.SetValue(target, v); else field.SetValue(target, v);
        }
    }
}
