/*
 * Adds tween steps to a CPath: each maps the step's 0..1 progress through an easing curve and
 * sends from + (to - from) * curve(t) to onValue, so the final value is exactly to. Example:
 * EasingCubicEaseIn from 0 to 10 at progress 0.5 gives 10 * 0.125 = 1.25.
 */
using System;

namespace org.ElvoMex.Core.Path
{
    public static class EasingPath
    {
        public static CPath EasingLinear(this CPath path, float time, float from, float to, Action<float> onValue)
        {
            return Tween(path, time, from, to, onValue, t => t);
        }

        public static CPath EasingCubicEaseIn(this CPath path, float time, float from, float to, Action<float> onValue)
        {
            return Tween(path, time, from, to, onValue, t => t * t * t);
        }

        public static CPath EasingCubicEaseOut(this CPath path, float time, float from, float to, Action<float> onValue)
        {
            return Tween(path, time, from, to, onValue, t => 1f - (1f - t) * (1f - t) * (1f - t));
        }

        private static CPath Tween(CPath path, float time, float from, float to, Action<float> onValue, Func<float, float> curve)
        {
            return path.Add(time, t => onValue(from + (to - from) * curve(t)));
        }
    }
}
