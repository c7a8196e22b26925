using UnityEngine;

namespace Hotfix.Core
{
    /// <summary>
    /// Math helpers for effects.
    /// </summary>
    public static class EMath
    {
        /// <summary>
        /// The point at t (0 at start, 1 at the target's current position) of an arc that rises
        /// height above the straight line at its middle.
        /// </summary>
        public static Vector3 Parabola(Vector3 start, Transform end, float height, float t)
        {
            return start + (end.position - start) * t + Vector3.up * (4 * height * t * (1 - t));
        }
    }
}
