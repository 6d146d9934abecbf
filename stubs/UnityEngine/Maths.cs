// Stand-in for the Unity engine (no Unity here): vectors, quaternions, Mathf, Random, Color and
// LayerMask. System.Numerics does the quaternion work.
using System;
using Num = System.Numerics;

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

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 up { get { return new Vector2(0f, 1f); } }
        public static Vector2 right { get { return new Vector2(1f, 0f); } }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
        public static implicit operator Vector4(Vector2 v) { return new Vector4(v.x, v.y, 0f, 0f); }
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

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
        public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
        public static Vector3 left { get { return new Vector3(-1f, 0f, 0f); } }
        public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }

        /// <summary>
        /// A vector too short to have a direction gives zero, as in Unity.
        /// </summary>
        public Vector3 normalized
        {
            get
            {
                float m = ToNum().Length();
                return m > 1e-5f ? this * (1f / m) : zero;
            }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return a + (b - a) * Mathf.Clamp01(t);
        }

        /// <summary>
        /// The angle in degrees between two directions, 0 to 180.
        /// </summary>
        public static float Angle(Vector3 from, Vector3 to)
        {
            float d = from.ToNum().Length() * to.ToNum().Length();
            if (d < 1e-15f) return 0f;
            return (float)Math.Acos(Math.Clamp(Num.Vector3.Dot(from.ToNum(), to.ToNum()) / d, -1f, 1f)) / Mathf.Deg2Rad;
        }

        /// <summary>
        /// Turns current toward target by at most maxRadiansDelta, and moves its length toward the
        /// target's by at most maxMagnitudeDelta.
        /// </summary>
        public static Vector3 RotateTowards(Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta)
        {
            float fromMag = current.ToNum().Length();
            float toMag = target.ToNum().Length();
            float angle = Angle(current, target) * Mathf.Deg2Rad;
            float mag = fromMag + Math.Clamp(toMag - fromMag, -maxMagnitudeDelta, maxMagnitudeDelta);
            if (angle <= maxRadiansDelta) return target.normalized * mag;
            Num.Vector3 axis = Num.Vector3.Cross(current.ToNum(), target.ToNum());
            if (axis.LengthSquared() < 1e-12f) axis = Num.Vector3.Cross(current.ToNum(), Math.Abs(current.y) < 0.9f * fromMag ? Num.Vector3.UnitY : Num.Vector3.UnitX);
            return Quaternion.AngleAxis(maxRadiansDelta / Mathf.Deg2Rad, From(axis)) * current.normalized * mag;
        }

        internal static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        internal Num.Vector3 ToNum() { return new Num.Vector3(x, y, z); }
        internal static Vector3 From(Num.Vector3 v) { return new Vector3(v.X, v.Y, v.Z); }
        public override string ToString() { return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z); }
    }

    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Vector4 Lerp(Vector4 a, Vector4 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector4(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t);
        }
    }

    public struct Quaternion
    {
        internal Num.Quaternion q;

        internal Quaternion(Num.Quaternion q)
        {
            this.q = q;
        }

        /// <summary>
        /// Internal in this stub, while Unity's Quaternion.identity is public.
        /// </summary>
        internal static Quaternion identity { get { return new Quaternion(Num.Quaternion.Identity); } }

        /// <summary>
        /// Degrees about z, then x, then y, as Unity applies them.
        /// </summary>
        public static Quaternion Euler(Vector3 euler)
        {
            return new Quaternion(Num.Quaternion.CreateFromYawPitchRoll(euler.y * Mathf.Deg2Rad, euler.x * Mathf.Deg2Rad, euler.z * Mathf.Deg2Rad));
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            return Vector3.From(Num.Vector3.Transform(point.ToNum(), rotation.q));
        }

        /// <summary>
        /// Unity multiplies two rotations with the * operator; here that is this internal method,
        /// and there is no such operator.
        /// </summary>
        internal static Quaternion Multiply(Quaternion a, Quaternion b) { return new Quaternion(a.q * b.q); }
        internal Quaternion Inverse() { return new Quaternion(Num.Quaternion.Inverse(q)); }

        internal static Quaternion AngleAxis(float degrees, Vector3 axis)
        {
            return new Quaternion(Num.Quaternion.CreateFromAxisAngle(Num.Vector3.Normalize(axis.ToNum()), degrees * Mathf.Deg2Rad));
        }

        internal static Quaternion FromToRotation(Vector3 from, Vector3 to)
        {
            Num.Vector3 a = Num.Vector3.Normalize(from.ToNum());
            Num.Vector3 b = Num.Vector3.Normalize(to.ToNum());
            float d = Num.Vector3.Dot(a, b);
            if (d < -0.99999f)
            {
                Num.Vector3 axis = Num.Vector3.Cross(Num.Vector3.UnitX, a);
                if (axis.LengthSquared() < 1e-6f) axis = Num.Vector3.Cross(Num.Vector3.UnitY, a);
                return AngleAxis(180f, Vector3.From(axis));
            }
            Num.Vector3 c = Num.Vector3.Cross(a, b);
            return new Quaternion(Num.Quaternion.Normalize(new Num.Quaternion(c, 1f + d)));
        }

        /// <summary>
        /// The rotation whose forward is the given direction and whose up leans to the world up.
        /// </summary>
        internal static Quaternion LookRotation(Vector3 forward)
        {
            Num.Vector3 z = Num.Vector3.Normalize(forward.ToNum());
            Num.Vector3 x = Num.Vector3.Cross(Num.Vector3.UnitY, z);
            if (x.LengthSquared() < 1e-10f) return FromToRotation(Vector3.forward, forward);
            x = Num.Vector3.Normalize(x);
            Num.Vector3 y = Num.Vector3.Cross(z, x);
            return new Quaternion(Num.Quaternion.CreateFromRotationMatrix(new Num.Matrix4x4(
                x.X, x.Y, x.Z, 0f, y.X, y.Y, y.Z, 0f, z.X, z.Y, z.Z, 0f, 0f, 0f, 0f, 1f)));
        }

        /// <summary>
        /// The Euler angles in degrees, each 0 to 360, that Euler turns back into this rotation.
        /// </summary>
        internal Vector3 ToEuler()
        {
            Num.Quaternion n = Num.Quaternion.Normalize(q);
            double m12 = 2.0 * (n.Y * n.Z - n.W * n.X);
            double ex = Math.Asin(Math.Clamp(-m12, -1.0, 1.0));
            double ey, ez;
            if (Math.Abs(m12) < 0.99999)
            {
                ey = Math.Atan2(2.0 * (n.X * n.Z + n.W * n.Y), 1.0 - 2.0 * (n.X * n.X + n.Y * n.Y));
                ez = Math.Atan2(2.0 * (n.X * n.Y + n.W * n.Z), 1.0 - 2.0 * (n.X * n.X + n.Z * n.Z));
            }
            else
            {
                ey = Math.Atan2(-2.0 * (n.X * n.Z - n.W * n.Y), 1.0 - 2.0 * (n.Y * n.Y + n.Z * n.Z));
                ez = 0.0;
            }
            return new Vector3(Wrap(ex), Wrap(ey), Wrap(ez));
        }

        private static float Wrap(double radians)
        {
            float degrees = (float)(radians / Mathf.Deg2Rad);
            if (degrees < 0f) degrees += 360f;
            return degrees >= 360f ? degrees - 360f : degrees;
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)Math.PI / 180f;

        public static float Sin(float f) { return (float)Math.Sin(f); }

        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }

        internal static float Clamp01(float t) { return Math.Clamp(t, 0f, 1f); }
    }

    public static class Random
    {
        private static System.Random _random = new System.Random();

        public static void InitState(int seed)
        {
            // A seed repeats this stub's System.Random sequence, not the numbers Unity's generator
            // gives for the same seed.
            _random = new System.Random(seed);
        }

        /// <summary>
        /// Both ends can come out.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * (_random.Next(0, 16777217) / 16777216f);
        }

        /// <summary>
        /// The upper end never comes out; an empty range gives its lower end.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            return minInclusive < maxExclusive ? _random.Next(minInclusive, maxExclusive) : minInclusive;
        }
    }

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
    }

    public struct LayerMask
    {
        /// <summary>
        /// One bit for each layer in the mask.
        /// </summary>
        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
    }
}
