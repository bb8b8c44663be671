// Stand-in for Unity.Mathematics: float2 and float4 (with Unity's implicit conversions to and from Vector2/Vector4),
// and the math functions the game calls.
using System;
using UnityEngine;

namespace Unity.Mathematics {
    /// <summary>
    /// Unlike Unity's float2, this struct has no == or != operators, no component-wise comparisons
    /// and no swizzles, so equality goes only through Equals.
    /// </summary>
    [Serializable]
    public struct float2 {
        public float x, y;
        public float2(float x, float y) { this.x = x; this.y = y; }
        public float2(float v) { x = y = v; }
        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public static float2 operator *(float2 a, float2 b) => new float2(a.x * b.x, a.y * b.y);
        public static float2 operator /(float2 a, float2 b) => new float2(a.x / b.x, a.y / b.y);
        public static float2 operator *(float2 a, float b) => new float2(a.x * b, a.y * b);
        public static float2 operator *(float a, float2 b) => new float2(a * b.x, a * b.y);
        public static float2 operator /(float2 a, float b) => new float2(a.x / b, a.y / b);
        public static float2 operator -(float2 a) => new float2(-a.x, -a.y);
        public static implicit operator float2(float v) => new float2(v);
        public static implicit operator float2(Vector2 v) => new float2(v.x, v.y);
        public static implicit operator Vector2(float2 v) => new Vector2(v.x, v.y);
        public override bool Equals(object o) => o is float2 o2 && x == o2.x && y == o2.y;
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"float2({x}f, {y}f)";
    }

    /// <summary>
    /// Unlike Unity's float4, this struct has no arithmetic operators, so it can only be built,
    /// converted to and from Vector4 and compared with Equals.
    /// </summary>
    [Serializable]
    public struct float4 {
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public float4(float v) { x = y = z = w = v; }
        public static implicit operator float4(float v) => new float4(v);
        public static implicit operator float4(Vector4 v) => new float4(v.x, v.y, v.z, v.w);
        public static implicit operator Vector4(float4 v) => new Vector4(v.x, v.y, v.z, v.w);
        public override bool Equals(object o) => o is float4 o2 && x == o2.x && y == o2.y && z == o2.z && w == o2.w;
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => $"float4({x}f, {y}f, {z}f, {w}f)";
    }

#pragma warning disable CS8981 // Unity's name
    public static class math {
        public const float PI = (float)Math.PI;
        public static float2 float2(float x, float y) => new float2(x, y);
        public static float min(float a, float b) => Math.Min(a, b);
        public static float2 min(float2 a, float2 b) => new float2(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
        public static float max(float a, float b) => Math.Max(a, b);
        public static float2 max(float2 a, float2 b) => new float2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        public static float clamp(float v, float a, float b) => max(a, min(b, v));
        public static float lerp(float a, float b, float t) => a + (b - a) * t;
        public static float abs(float v) => Math.Abs(v);
        public static float sign(float v) => v > 0 ? 1f : v < 0 ? -1f : 0f;
        public static float dot(float2 a, float2 b) => a.x * b.x + a.y * b.y;
        public static float length(float2 v) => (float)Math.Sqrt(dot(v, v));
        public static float distance(float2 a, float2 b) => length(b - a);
        public static float2 normalizesafe(float2 v, float2 defaultvalue = default) { float l = dot(v, v); return l > 1.17549435e-38f ? v / (float)Math.Sqrt(l) : defaultvalue; }
    }
}

// A namespace, not the struct: the game's files call UnityEngine's Random.Range while importing Unity.Mathematics, so a type
// named Random here would make them ambiguous; two files alias Unity.Mathematics.Random without using it.
namespace Unity.Mathematics.Random {
    internal static class Placeholder { }
}
