// Stand-in for Unity's math types (Unity does not run here): left-handed, degrees, plain quaternion math.
using System;
using N = System.Numerics;

namespace UnityEngine;

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public float this[int i] => i == 0 ? x : i == 1 ? y : z;

    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 one => new Vector3(1, 1, 1);
    public static Vector3 up => new Vector3(0, 1, 0);
    public static Vector3 down => -up;
    public static Vector3 right => new Vector3(1, 0, 0);
    public static Vector3 left => -right;
    public static Vector3 forward => new Vector3(0, 0, 1);

    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => MathF.Sqrt(sqrMagnitude);
    public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
    public void Normalize() => this = normalized;
    public void Scale(Vector3 s) => this = Scale(this, s);

    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    public static Vector3 Cross(Vector3 a, Vector3 b) => From(N.Vector3.Cross(a.V, b.V));
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
    /// <summary>
    /// If either vector is zero, the quotient is 0 and the angle comes out as 90 here, while Unity
    /// returns 0.
    /// </summary>
    public static float Angle(Vector3 a, Vector3 b) =>
        MathF.Acos(Math.Clamp(N.Vector3.Dot(a.V, b.V) / (a.magnitude * b.magnitude + 1e-10f), -1, 1)) * Mathf.Rad2Deg;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => a + -b;
    public static Vector3 operator -(Vector3 a) => a * -1;
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => a * (1 / d);
    public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";

    internal N.Vector3 V => new N.Vector3(x, y, z);
    internal static Vector3 From(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
}

public struct Quaternion
{
    N.Quaternion q;
    Quaternion(N.Quaternion q) { this.q = N.Quaternion.Normalize(q); }

    public static Quaternion identity => new Quaternion(N.Quaternion.Identity);
    public static Quaternion AngleAxis(float angle, Vector3 axis) => new Quaternion(N.Quaternion.CreateFromAxisAngle(axis.normalized.V, angle * Mathf.Deg2Rad));
    // about z, then x, then y
    public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
    public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
    public static Quaternion Inverse(Quaternion a) => new Quaternion(N.Quaternion.Inverse(a.q));
    public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => new Quaternion(N.Quaternion.Slerp(a.q, b.q, Mathf.Clamp01(t)));

    public static Quaternion LookRotation(Vector3 forward, Vector3 up)
    {
        Vector3 z = forward.normalized, x = Vector3.Cross(up, z).normalized, y = Vector3.Cross(z, x);
        return new Quaternion(N.Quaternion.CreateFromRotationMatrix(new N.Matrix4x4(x.x, x.y, x.z, 0, y.x, y.y, y.z, 0, z.x, z.y, z.z, 0, 0, 0, 0, 1)));
    }

    // in 0..360, for the z, x, y order of Euler
    public Vector3 eulerAngles
    {
        get
        {
            Vector3 r = this * Vector3.right, u = this * Vector3.up, f = this * Vector3.forward;
            return new Vector3(Degrees(MathF.Asin(Math.Clamp(-f.y, -1, 1))), Degrees(MathF.Atan2(f.x, f.z)), Degrees(MathF.Atan2(r.y, u.y)));
        }
    }
    static float Degrees(float radians) => (radians * Mathf.Rad2Deg + 360) % 360;

    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.q * b.q);
    public static Vector3 operator *(Quaternion a, Vector3 v) => Vector3.From(N.Vector3.Transform(v.V, a.q));
}

public static class Mathf
{
    public const float PI = MathF.PI, Deg2Rad = PI / 180f, Rad2Deg = 180f / PI;
    public static float Max(float a, float b) => Math.Max(a, b);
    public static float Sin(float a) => MathF.Sin(a);
    public static float Clamp01(float v) => Math.Clamp(v, 0f, 1f);
}

public static class Random
{
    /// <summary>
    /// The fixed seed gives the same sequence on every run, while Unity seeds its generator
    /// differently at each start.
    /// </summary>
    static readonly System.Random random = new System.Random(1);
    public static float value => (float)random.NextDouble();
    public static float Range(float min, float max) => min + (max - min) * value;
    public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1; }
}

public struct Ray
{
    public Vector3 origin, direction;
    public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
}

public struct RaycastHit
{
    public Vector3 point;
    public Collider collider;
}

public struct Bounds
{
    public Vector3 center, extents;
    /// <summary>
    /// The second argument is the half size here, while Unity's constructor takes the full size.
    /// </summary>
    public Bounds(Vector3 center, Vector3 extents) { this.center = center; this.extents = extents; }
    public Vector3 min => center - extents;
    public Vector3 max => center + extents;
    public bool Contains(Vector3 p) => Intersects(new Bounds(p, Vector3.zero));

    public bool Intersects(Bounds b)
    {
        for (int i = 0; i < 3; i++) if (min[i] > b.max[i] || max[i] < b.min[i]) return false;
        return true;
    }

    // slab test: the distance along the ray to where it enters the box
    public bool IntersectRay(Ray ray, out float distance)
    {
        float far = float.MaxValue;
        distance = 0;
        for (int i = 0; i < 3; i++)
        {
            float t1 = (min[i] - ray.origin[i]) / ray.direction[i], t2 = (max[i] - ray.origin[i]) / ray.direction[i];
            distance = Math.Max(distance, Math.Min(t1, t2));
            far = Math.Min(far, Math.Max(t1, t2));
        }
        return distance <= far;
    }
}
