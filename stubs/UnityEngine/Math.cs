// Stand-in of the Unity engine for this project: vectors, quaternions, colours, Mathf, Random,
// bounds, layer masks, rays and animation curves. Not Unity's code.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public void Set(float newX, float newY) { x = newX; y = newY; }

        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : zero;

        public void Set(float newX, float newY, float newZ) { x = newX; y = newY; z = newZ; }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y, z);

        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return a + (b - a) * t;
        }

        /// <summary>Critically damped spring towards the target, as a camera glide needs.</summary>
        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime)
        {
            float fX = currentVelocity.x, fY = currentVelocity.y, fZ = currentVelocity.z;
            Vector3 v3Result = new Vector3(
                Mathf.SmoothDamp(current.x, target.x, ref fX, smoothTime),
                Mathf.SmoothDamp(current.y, target.y, ref fY, smoothTime),
                Mathf.SmoothDamp(current.z, target.z, ref fZ, smoothTime));
            currentVelocity = new Vector3(fX, fY, fZ);
            return v3Result;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 v3Axis = new Vector3(q.x, q.y, q.z);
            Vector3 v3T = Vector3.Cross(v3Axis, v) * 2f;
            return v + v3T * q.w + Vector3.Cross(v3Axis, v3T);
        }

        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        public static Quaternion Inverse(Quaternion q)
        {
            float fNorm = Dot(q, q);
            return new Quaternion(-q.x / fNorm, -q.y / fNorm, -q.z / fNorm, q.w / fNorm);
        }

        /// <summary>Angle in degrees between two rotations.</summary>
        public static float Angle(Quaternion a, Quaternion b)
        {
            float fDot = Math.Min(Math.Abs(Dot(a, b)), 1f);
            return fDot > 1f - 1e-6f ? 0f : (float)Math.Acos(fDot) * 2f * Mathf.Rad2Deg;
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float fSign = Dot(a, b) < 0f ? -1f : 1f;
            return Normalize(new Quaternion(a.x + (b.x * fSign - a.x) * t, a.y + (b.y * fSign - a.y) * t, a.z + (b.z * fSign - a.z) * t, a.w + (b.w * fSign - a.w) * t));
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float fDot = Dot(a, b);
            if (fDot < 0f)
            {
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
                fDot = -fDot;
            }
            if (fDot > 0.9995f) return Lerp(a, b, t);
            double dTheta = Math.Acos(fDot);
            float fA = (float)(Math.Sin((1 - t) * dTheta) / Math.Sin(dTheta));
            float fB = (float)(Math.Sin(t * dTheta) / Math.Sin(dTheta));
            return new Quaternion(a.x * fA + b.x * fB, a.y * fA + b.y * fB, a.z * fA + b.z * fB, a.w * fA + b.w * fB);
        }

        private static Quaternion Normalize(Quaternion q)
        {
            float fLength = (float)Math.Sqrt(Dot(q, q));
            return new Quaternion(q.x / fLength, q.y / fLength, q.z / fLength, q.w / fLength);
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color black => new Color(0f, 0f, 0f);
        public static Color blue => new Color(0f, 0f, 1f);

        /// <summary>
        /// The four channels are compared exactly; Unity's Color equality allows a tiny tolerance,
        /// so colours that differ only by rounding are equal there but not here.
        /// </summary>
        public static bool operator ==(Color lhs, Color rhs) => lhs.r == rhs.r && lhs.g == rhs.g && lhs.b == rhs.b && lhs.a == rhs.a;
        public static bool operator !=(Color lhs, Color rhs) => !(lhs == rhs);
        public override bool Equals(object other) => other is Color c && this == c;
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);

        public static Color HSVToRGB(float H, float S, float V)
        {
            float fH = (H - (float)Math.Floor(H)) * 6f;
            int iSector = (int)fH % 6;
            float fF = fH - (float)Math.Floor(fH);
            float fP = V * (1f - S), fQ = V * (1f - S * fF), fT = V * (1f - S * (1f - fF));
            return iSector switch
            {
                0 => new Color(V, fT, fP),
                1 => new Color(fQ, V, fP),
                2 => new Color(fP, V, fT),
                3 => new Color(fP, fQ, V),
                4 => new Color(fT, fP, V),
                _ => new Color(V, fP, fQ),
            };
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Infinity = float.PositiveInfinity;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Repeat(float t, float length) => Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);

        public static float DeltaAngle(float current, float target)
        {
            float fDelta = Repeat(target - current, 360f);
            return fDelta > 180f ? fDelta - 360f : fDelta;
        }

        /// <summary>Critically damped spring over Time.deltaTime; never overshoots the target.</summary>
        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime)
        {
            float fDeltaTime = Time.deltaTime;
            smoothTime = Math.Max(0.0001f, smoothTime);
            float fOmega = 2f / smoothTime;
            float fX = fOmega * fDeltaTime;
            float fExp = 1f / (1f + fX + 0.48f * fX * fX + 0.235f * fX * fX * fX);
            float fChange = current - target;
            float fTemp = (currentVelocity + fOmega * fChange) * fDeltaTime;
            currentVelocity = (currentVelocity - fOmega * fTemp) * fExp;
            float fOutput = target + (fChange + fTemp) * fExp;
            if (target - current > 0f == fOutput > target)
            {
                fOutput = target;
                currentVelocity = fDeltaTime > 0f ? (fOutput - target) / fDeltaTime : 0f;
            }
            return fOutput;
        }

        public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime)
        {
            return SmoothDamp(current, current + DeltaAngle(current, target), ref currentVelocity, smoothTime);
        }
    }

    public static class Random
    {
        private static System.Random s_random = new System.Random();

        /// <summary>
        /// A seed restarts System.Random, so the numbers for a given seed differ from those that
        /// Unity's own generator gives.
        /// </summary>
        public static void InitState(int seed) => s_random = new System.Random(seed);

        /// <summary>
        /// The result lies in [0, 1) here because NextDouble never returns 1; Unity's value can
        /// also return 1.
        /// </summary>
        public static float value => (float)s_random.NextDouble();

        /// <summary>Both ends included.</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)s_random.NextDouble() * (maxInclusive - minInclusive);

        /// <summary>Upper end excluded; an empty range gives the lower end.</summary>
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : s_random.Next(minInclusive, maxExclusive);

        public static Color ColorHSV() => Color.HSVToRGB(value, value, value);
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;
    }

    public struct LayerMask
    {
        private int m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    /// <summary>
    /// The ease-in-out curve from (timeStart, valueStart) to (timeEnd, valueEnd), clamped at both
    /// ends.
    /// </summary>
    public class AnimationCurve
    {
        private float m_fTimeStart, m_fValueStart, m_fTimeEnd, m_fValueEnd;

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve { m_fTimeStart = timeStart, m_fValueStart = valueStart, m_fTimeEnd = timeEnd, m_fValueEnd = valueEnd };
        }

        public float Evaluate(float time)
        {
            float fT = Mathf.Clamp01((time - m_fTimeStart) / (m_fTimeEnd - m_fTimeStart));
            return m_fValueStart + (m_fValueEnd - m_fValueStart) * fT * fT * (3f - 2f * fT);
        }
    }
}
