// Stand-in of the engine's Mathf, Rect and Random, computed for real.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static float Abs(float f) => Math.Abs(f);
        public static float Floor(float f) => (float)Math.Floor(f);
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Acos(float f) => (float)Math.Acos(f);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Tan(float f) => (float)Math.Tan(f);
    }

    public struct Rect : IEquatable<Rect>
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        // Like the engine: a negative width or height spans to the left or below.
        public bool Overlaps(Rect other)
        {
            float ax0 = Math.Min(x, x + width), ax1 = Math.Max(x, x + width);
            float ay0 = Math.Min(y, y + height), ay1 = Math.Max(y, y + height);
            float bx0 = Math.Min(other.x, other.x + other.width), bx1 = Math.Max(other.x, other.x + other.width);
            float by0 = Math.Min(other.y, other.y + other.height), by1 = Math.Max(other.y, other.y + other.height);
            return bx1 > ax0 && bx0 < ax1 && by1 > ay0 && by0 < ay1;
        }

        public bool Equals(Rect other) => x.Equals(other.x) && y.Equals(other.y) && width.Equals(other.width) && height.Equals(other.height);
        public override bool Equals(object other) => other is Rect r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(x, y, width, height);
        public override string ToString() => $"(x:{x:F2}, y:{y:F2}, width:{width:F2}, height:{height:F2})";
    }

    public static class Random
    {
        // Fixed seed: runs repeat.
        private static System.Random rng = new System.Random(0);

        // Max is exclusive; max <= min gives min.
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);

        // Both ends inclusive.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)rng.NextDouble() * (maxInclusive - minInclusive);
    }
}
