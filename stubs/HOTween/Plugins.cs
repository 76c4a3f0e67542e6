// Stand-in for HOTween's plugins: a Vector3 path followed at constant speed from the start value through its points.
using UnityEngine;

namespace Holoville.HOTween.Plugins.Core
{
    public abstract class TweenPlugin
    {
        public abstract void Begin(object start);
        public abstract object Evaluate(float t);
    }
}

namespace Holoville.HOTween.Plugins
{
    public class PlugVector3Path : Holoville.HOTween.Plugins.Core.TweenPlugin
    {
        readonly Vector3[] path;
        Vector3[] points;
        float[] lengths;
        float total;

        /// <summary>
        /// The path type is not used and segments are always straight, as with HOTween's
        /// PathType.Linear. HOTween's Curved type does not exist here.
        /// </summary>
        public PlugVector3Path(Vector3[] path, PathType pathType) { this.path = path; }

        public override void Begin(object start)
        {
            points = new Vector3[path.Length + 1];
            points[0] = (Vector3)start;
            path.CopyTo(points, 1);
            lengths = new float[path.Length];
            total = 0f;
            for (int i = 0; i < lengths.Length; i++) total += lengths[i] = (points[i + 1] - points[i]).magnitude;
        }

        public override object Evaluate(float t)
        {
            float d = Mathf.Clamp01(t) * total;
            for (int i = 0; i < lengths.Length; i++)
            {
                if (d <= lengths[i] && lengths[i] > 0f) return points[i] + (points[i + 1] - points[i]) * (d / lengths[i]);
                d -= lengths[i];
            }
            return points[points.Length - 1];
        }
    }
}
