// Stand-in for the Unity.Mathematics package: the vector types, functions, random generator and noise
// that src/ calls.
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    /// <summary>
    /// Gives the generators vector structs that convert implicitly to and from Vector2 and Vector3,
    /// scalar and vector math over System.Math and MathF, a seeded xorshift Random and 2D gradient
    /// noise, all in plain managed code.
    /// </summary>
    public struct float2
    {
        public float x;
        public float y;

        public float2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public static float2 operator -(float2 a, float b) => new float2(a.x - b, a.y - b);
        public static float2 operator -(float2 a) => new float2(-a.x, -a.y);
        public static float2 operator *(float2 a, float b) => new float2(a.x * b, a.y * b);
        public static float2 operator *(float a, float2 b) => b * a;

        public static implicit operator float2(int2 v) => new float2(v.x, v.y);
        public static implicit operator float2(Vector2 v) => new float2(v.x, v.y);
        public static implicit operator Vector2(float2 v) => new Vector2(v.x, v.y);
    }

    public struct float3
    {
        public float x;
        public float y;
        public float z;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
        public static float3 operator *(float a, float3 b) => new float3(a * b.x, a * b.y, a * b.z);

        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
    }

    public struct int2
    {
        public int x;
        public int y;

        public int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        // Truncates toward zero.
        public int2(float2 v)
        {
            x = (int)v.x;
            y = (int)v.y;
        }

        public static explicit operator int2(float2 v) => new int2(v);
    }

    public static class math
    {
        public const float PI = 3.14159265358979f;

        public static float2 float2(float v) => new float2(v, v);
        public static float2 float2(float x, float y) => new float2(x, y);
        public static float3 float3(float x, float y, float z) => new float3(x, y, z);
        public static int2 int2(int x, int y) => new int2(x, y);

        public static int min(int a, int b) => Math.Min(a, b);
        public static float min(float a, float b) => Math.Min(a, b);
        public static int max(int a, int b) => Math.Max(a, b);
        public static float max(float a, float b) => Math.Max(a, b);
        public static float abs(float v) => Math.Abs(v);
        public static float sqrt(float v) => MathF.Sqrt(v);
        public static float sin(float v) => MathF.Sin(v);
        public static float cos(float v) => MathF.Cos(v);
        public static float floor(float v) => MathF.Floor(v);
        public static float lerp(float a, float b, float t) => a + (b - a) * t;
        public static float2 lerp(float2 a, float2 b, float t) => a + (b - a) * t;

        public static float dot(float2 a, float2 b) => a.x * b.x + a.y * b.y;
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float lengthsq(float2 v) => dot(v, v);
        public static float length(float2 v) => sqrt(dot(v, v));
        public static float2 normalize(float2 v) => v * (1f / length(v));
        public static float3 normalize(float3 v) => (1f / sqrt(dot(v, v))) * v;
        public static float3 cross(float3 a, float3 b) => Vector3.Cross(a, b);
    }

    /// <summary>
    /// Xorshift generator; the same seed gives the same sequence.
    /// </summary>
    public struct Random
    {
        uint m_State;

        public Random(uint seed)
        {
            m_State = seed == 0 ? 0x6E624EB7u : seed;
        }

        uint NextState()
        {
            uint s = m_State;
            s ^= s << 13;
            s ^= s >> 17;
            s ^= s << 5;
            m_State = s;
            return s;
        }

        /// <summary>
        /// In min..max, max excluded.
        /// </summary>
        public int NextInt(int min, int max) => min + (int)(NextState() % (uint)(max - min));

        /// <summary>
        /// In 0..1, 1 excluded.
        /// </summary>
        public float NextFloat() => (NextState() >> 8) * (1f / 16777216f);

        public float NextFloat(float min, float max) => min + NextFloat() * (max - min);
    }

    /// <summary>
    /// Gradient noise over float2 with a random unit gradient at each integer lattice point. The
    /// compute shader in src/Shaders/HeightMap.compute holds the same functions.
    /// </summary>
    public static class noise
    {
        /// <summary>
        /// These functions hash the lattice with their own integer hash, not the permutation
        /// Unity.Mathematics uses, so the same point gives other values than the package's cnoise
        /// and snoise.
        /// </summary>
        const float simplexScale = 99f;

        static uint Hash(int x, int y)
        {
            uint h = (uint)x * 374761393u + (uint)y * 668265263u;
            h = (h ^ (h >> 13)) * 1274126177u;
            return h ^ (h >> 16);
        }

        static float2 Gradient(int x, int y)
        {
            float angle = (Hash(x, y) >> 8) * (2f * math.PI / 16777216f);
            return new float2(math.cos(angle), math.sin(angle));
        }

        /// <summary>
        /// Classic Perlin noise: gradients at the four cell corners blended by a quintic fade.
        /// </summary>
        public static float cnoise(float2 p)
        {
            int ix = (int)math.floor(p.x), iy = (int)math.floor(p.y);
            float2 f = new float2(p.x - math.floor(p.x), p.y - math.floor(p.y));
            float n00 = math.dot(Gradient(ix, iy), f);
            float n10 = math.dot(Gradient(ix + 1, iy), f - new float2(1, 0));
            float n01 = math.dot(Gradient(ix, iy + 1), f - new float2(0, 1));
            float n11 = math.dot(Gradient(ix + 1, iy + 1), f - new float2(1, 1));
            float ux = f.x * f.x * f.x * (f.x * (f.x * 6 - 15) + 10);
            float uy = f.y * f.y * f.y * (f.y * (f.y * 6 - 15) + 10);
            return 1.41421356f * math.lerp(math.lerp(n00, n10, ux), math.lerp(n01, n11, ux), uy);
        }

        /// <summary>
        /// Simplex noise: the three corners of the skewed triangle that holds p, each with a radial
        /// falloff.
        /// </summary>
        public static float snoise(float2 p)
        {
            const float F2 = 0.366025403784f, G2 = 0.211324865405f;
            float s = (p.x + p.y) * F2;
            int i = (int)math.floor(p.x + s), j = (int)math.floor(p.y + s);
            float t = (i + j) * G2;
            float2 d0 = p - new float2(i - t, j - t);
            int ox = d0.x > d0.y ? 1 : 0, oy = 1 - ox;
            float2 d1 = d0 - new float2(ox - G2, oy - G2);
            float2 d2 = d0 - new float2(1 - 2 * G2, 1 - 2 * G2);
            return simplexScale * (Corner(i, j, d0) + Corner(i + ox, j + oy, d1) + Corner(i + 1, j + 1, d2));
        }

        static float Corner(int x, int y, float2 d)
        {
            float w = 0.5f - math.dot(d, d);
            return w > 0 ? w * w * w * w * math.dot(Gradient(x, y), d) : 0;
        }
    }
}
