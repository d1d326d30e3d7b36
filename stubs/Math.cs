// Stand-in for UnityEngine's math types: Vector2, Vector3, Quaternion, Matrix4x4, Mathf, Color, Rect
// and Bounds. Not Unity: only the members the scripts, the host and this stand-in call.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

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

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 forward => new Vector3(0, 0, 1);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp(t, 0, 1);
        internal static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        /// <summary>
        /// Degrees; Z first, then X, then Y, as Unity applies them.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) =>
            AngleAxis(y, new Vector3(0, 1, 0)) * AngleAxis(x, new Vector3(1, 0, 0)) * AngleAxis(z, new Vector3(0, 0, 1));

        static Quaternion AngleAxis(float degrees, Vector3 axis)
        {
            double half = degrees * Math.PI / 360;
            float s = (float)Math.Sin(half);
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }

        /// <summary>
        /// Looks along forward with world up; a zero forward gives identity.
        /// </summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            if (forward.sqrMagnitude < 1e-10f) return identity;
            Vector3 f = forward.normalized;
            float yaw = (float)(Math.Atan2(f.x, f.z) * 180 / Math.PI);
            float pitch = (float)(-Math.Asin(f.y) * 180 / Math.PI);
            return Euler(pitch, yaw, 0);
        }

        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            float dot = Math.Min(Math.Abs(from.x * to.x + from.y * to.y + from.z * to.z + from.w * to.w), 1);
            float angle = (float)(Math.Acos(dot) * 2 * 180 / Math.PI);
            if (angle < 1e-3f) return to;
            return Slerp(from, to, Math.Min(1, maxDegreesDelta / angle));
        }

        static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            if (dot < 0)
            {
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
                dot = -dot;
            }
            double theta = Math.Acos(Math.Min(dot, 1));
            double sin = Math.Sin(theta);
            float wa = sin < 1e-6 ? 1 - t : (float)(Math.Sin((1 - t) * theta) / sin);
            float wb = sin < 1e-6 ? t : (float)(Math.Sin(t * theta) / sin);
            return new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb);
        }

        internal static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
            return new Vector3(r.x, r.y, r.z);
        }
    }

    /// <summary>
    /// Kept as the translation alone, the one part the navigation stand-in reads.
    /// </summary>
    public struct Matrix4x4
    {
        internal Vector3 m_position;

        internal Matrix4x4(Vector3 position)
        {
            m_position = position;
        }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);

        public static float PingPong(float t, float length)
        {
            // C#'s % keeps the sign of t, so a negative t gives a negative phase: t = -1, length =
            // 2 gives phase -1 and a result of -1, while Unity's PingPong first wraps t into 0 to
            // 2·length and returns 1.
            float phase = t % (length * 2);
            return length - Math.Abs(phase - length);
        }
    }

    /// <summary>
    /// Has no alpha channel, unlike Unity's Color, whose three-argument constructor sets alpha to
    /// 1.
    /// </summary>
    public struct Color
    {
        public float r;
        public float g;
        public float b;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }
    }

    public struct Rect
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
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        /// <summary>
        /// Boxes that only touch do not intersect.
        /// </summary>
        internal bool Intersects(Bounds other)
        {
            // The strict < makes boxes that touch miss: centres 1 apart with sizes of 1 give gap 1
            // and reach 1, so false, where Unity's Bounds.Intersects compares with <= and >= and
            // returns true.
            Vector3 gap = center - other.center;
            Vector3 reach = (size + other.size) * 0.5f;
            return Math.Abs(gap.x) < reach.x && Math.Abs(gap.y) < reach.y && Math.Abs(gap.z) < reach.z;
        }
    }
}
