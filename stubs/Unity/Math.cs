// Stand-in for the Unity engine's value types (UnityEngine.CoreModule): vectors, rotations, colours,
// bounds and Mathf, with the arithmetic the project uses.
using System;

namespace UnityEngine {
  public struct Vector2Int {
    public int x, y;

    public Vector2Int(int x, int y) {
      this.x = x;
      this.y = y;
    }

    public static Vector2Int zero => default;
  }

  public struct Vector3 : IEquatable<Vector3> {
    public float x, y, z;

    public Vector3(float x, float y, float z) {
      this.x = x;
      this.y = y;
      this.z = z;
    }

    public static Vector3 zero => default;
    public static Vector3 one => new(1, 1, 1);
    public static Vector3 up => new(0, 1, 0);
    public static Vector3 forward => new(0, 0, 1);

    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => MathF.Sqrt(sqrMagnitude);
    public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

    public static float SqrMagnitude(Vector3 v) => v.sqrMagnitude;
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

    public static Vector3 Cross(Vector3 a, Vector3 b) =>
      new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

    public static float Angle(Vector3 from, Vector3 to) {
      var denominator = MathF.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
      return denominator < 1e-15f ? 0 : MathF.Acos(Math.Clamp(Dot(from, to) / denominator, -1, 1)) * 180f / MathF.PI;
    }

    public static float SignedAngle(Vector3 from, Vector3 to, Vector3 axis) =>
      Angle(from, to) * (Dot(axis, Cross(from, to)) < 0 ? -1 : 1);

    public bool Equals(Vector3 other) => this == other;
    public override bool Equals(object other) => other is Vector3 v && this == v;
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
  }

  public struct Quaternion {
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w) {
      this.x = x;
      this.y = y;
      this.z = z;
      this.w = w;
    }

    public static Quaternion identity => new(0, 0, 0, 1);

    public static Vector3 operator *(Quaternion q, Vector3 v) {
      var u = new Vector3(q.x, q.y, q.z);
      return u * (2f * Vector3.Dot(u, v)) + v * (q.w * q.w - Vector3.Dot(u, u)) + Vector3.Cross(u, v) * (2f * q.w);
    }
  }

  public struct Color : IEquatable<Color> {
    public float r, g, b, a;

    public Color(float r, float g, float b, float a = 1f) {
      this.r = r;
      this.g = g;
      this.b = b;
      this.a = a;
    }

    public static Color white => new(1, 1, 1);
    public static Color yellow => new(1, 0.92f, 0.016f);

    public static Color operator *(Color c, float d) => new(c.r * d, c.g * d, c.b * d, c.a * d);
    public static bool operator ==(Color a, Color b) => a.Equals(b);
    public static bool operator !=(Color a, Color b) => !a.Equals(b);

    public bool Equals(Color other) => r == other.r && g == other.g && b == other.b && a == other.a;
    public override bool Equals(object other) => other is Color c && Equals(c);
    public override int GetHashCode() => HashCode.Combine(r, g, b, a);
    public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
  }

  public struct Bounds {
    public Vector3 center, extents;

    public Bounds(Vector3 center, Vector3 size) {
      this.center = center;
      extents = size * 0.5f;
    }

    public bool Contains(Vector3 point) =>
      MathF.Abs(point.x - center.x) <= extents.x &&
      MathF.Abs(point.y - center.y) <= extents.y &&
      MathF.Abs(point.z - center.z) <= extents.z;
  }

  public struct Rect {
    public float x, y, width, height;

    public Rect(float x, float y, float width, float height) {
      this.x = x;
      this.y = y;
      this.width = width;
      this.height = height;
    }

    public bool Contains(Vector3 point) => point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
  }

  public static class Mathf {
    public static float Round(float f) => MathF.Round(f, MidpointRounding.ToEven);
    public static float Abs(float f) => MathF.Abs(f);
    public static float Sqrt(float f) => MathF.Sqrt(f);
    public static int Min(int a, int b) => Math.Min(a, b);
    public static float Min(params float[] values) => values.Length == 0 ? 0 : System.Linq.Enumerable.Min(values);
    public static float Max(params float[] values) => values.Length == 0 ? 0 : System.Linq.Enumerable.Max(values);

    public static bool Approximately(float a, float b) =>
      MathF.Abs(b - a) < MathF.Max(1E-06f * MathF.Max(MathF.Abs(a), MathF.Abs(b)), float.Epsilon * 8f);
  }
}
