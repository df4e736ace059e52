// A stand-in for Unity's engine: vectors, rotations and the math the game's scripts call.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2 (float x, float y) {
            this.x = x;
            this.y = y;
        }

        public float sqrMagnitude => x * x + y * y;
        /// <summary>
        /// A zero vector gives NaN components here; Unity's normalized gives the zero vector.
        /// </summary>
        public Vector2 normalized => this * (1 / Mathf.Sqrt (sqrMagnitude));

        public static Vector2 operator - (Vector2 a, Vector2 b) => new Vector2 (a.x - b.x, a.y - b.y);
        public static Vector2 operator * (Vector2 a, float d) => new Vector2 (a.x * d, a.y * d);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3 (float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float this[int index] {
            // Any index other than 0 and 1 reads or writes z here; Unity throws for indices
            // outside 0 to 2.
            get => index == 0 ? x : index == 1 ? y : z;
            set {
                if (index == 0) x = value; else if (index == 1) y = value; else z = value;
            }
        }

        public static Vector3 zero => new Vector3 (0, 0, 0);
        public static Vector3 up => new Vector3 (0, 1, 0);
        public static Vector3 down => new Vector3 (0, -1, 0);
        public static Vector3 forward => new Vector3 (0, 0, 1);

        public static Vector3 operator + (Vector3 a, Vector3 b) => new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator - (Vector3 a, Vector3 b) => new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator * (Vector3 a, float d) => new Vector3 (a.x * d, a.y * d, a.z * d);

        public static Vector3 Cross (Vector3 a, Vector3 b) => new Vector3 (a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static float Distance (Vector3 a, Vector3 b) {
            Vector3 d = a - b;
            return Mathf.Sqrt (d.x * d.x + d.y * d.y + d.z * d.z);
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion (float x, float y, float z, float w) {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion (0, 0, 0, 1);

        static Quaternion AngleAxis (float angle, float x, float y, float z) {
            float half = angle * Mathf.Deg2Rad / 2, sin = Mathf.Sin (half);
            return new Quaternion (x * sin, y * sin, z * sin, Mathf.Cos (half));
        }

        // Unity's order: about z, then x, then y.
        public static Quaternion Euler (float x, float y, float z) => AngleAxis (y, 0, 1, 0) * AngleAxis (x, 1, 0, 0) * AngleAxis (z, 0, 0, 1);
        public static Quaternion Euler (Vector3 euler) => Euler (euler.x, euler.y, euler.z);
        public static Quaternion Inverse (Quaternion q) => new Quaternion (-q.x, -q.y, -q.z, q.w);

        public static Quaternion Lerp (Quaternion a, Quaternion b, float t) {
            t = Mathf.Clamp (t, 0, 1);
            float sign = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0 ? -1 : 1;
            var q = new Quaternion (a.x + (sign * b.x - a.x) * t, a.y + (sign * b.y - a.y) * t, a.z + (sign * b.z - a.z) * t, a.w + (sign * b.w - a.w) * t);
            float length = Mathf.Sqrt (q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion (q.x / length, q.y / length, q.z / length, q.w / length);
        }

        public static Quaternion operator * (Quaternion a, Quaternion b) => new Quaternion (
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator * (Quaternion q, Vector3 v) {
            var axis = new Vector3 (q.x, q.y, q.z);
            Vector3 t = Vector3.Cross (axis, v) * 2;
            return v + t * q.w + Vector3.Cross (axis, t);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect (float x, float y, float width, float height) {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float) Math.PI / 180;

        public static float Sin (float f) => (float) Math.Sin (f);
        public static float Cos (float f) => (float) Math.Cos (f);
        public static float Sqrt (float f) => (float) Math.Sqrt (f);
        public static float Floor (float f) => (float) Math.Floor (f);
        public static int FloorToInt (float f) => (int) Math.Floor (f);
        public static int CeilToInt (float f) => (int) Math.Ceiling (f);
        /// <summary>
        /// Math.Clamp throws when min exceeds max; Unity's Mathf.Clamp does not.
        /// </summary>
        public static float Clamp (float value, float min, float max) => Math.Clamp (value, min, max);
    }
}
