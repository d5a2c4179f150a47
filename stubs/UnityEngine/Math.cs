// Stands in for UnityEngine's value types and math: Vector2, Vector3, Vector2Int, Quaternion, Color, Mathf, Random.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);

        public static Vector2 right => new Vector2(1f, 0f);

        public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);

        public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);

        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
    }

    [Serializable]
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    [Serializable]
    public struct Vector2Int
    {
        public int x;
        public int y;

        public Vector2Int(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Quaternion
    {
        /// <summary>
        /// Returns the default quaternion whatever the angles are; Unity builds the rotation from
        /// them.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) => new Quaternion();
    }

    [Serializable]
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        public static int Max(int a, int b) => Math.Max(a, b);

        public static float Max(params float[] values) => values.Length == 0 ? 0f : System.Linq.Enumerable.Max(values);

        public static int Min(int a, int b) => Math.Min(a, b);

        public static float Min(float a, float b) => Math.Min(a, b);

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        public static float Floor(float f) => MathF.Floor(f);

        public static int FloorToInt(float f) => (int)MathF.Floor(f);

        public static float Pow(float f, float p) => MathF.Pow(f, p);

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

        public static float Clamp01(float value) => Clamp(value, 0f, 1f);

        public static bool Approximately(float a, float b) => MathF.Abs(b - a) < MathF.Max(1E-06f * MathF.Max(MathF.Abs(a), MathF.Abs(b)), float.Epsilon * 8f);
    }

    public static class Random
    {
        /// <summary>
        /// Never reaches 1 because NextSingle stays below 1; Unity's value can be 1.
        /// </summary>
        public static float value => System.Random.Shared.NextSingle();

        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : System.Random.Shared.Next(minInclusive, maxExclusive);

        /// <summary>
        /// Never reaches maxInclusive for the same reason, though Unity's float Range includes it.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * System.Random.Shared.NextSingle();
    }
}
