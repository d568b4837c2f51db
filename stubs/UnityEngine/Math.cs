// Stand-in for the Unity engine: vectors, colours and maths helpers.
using System;

namespace UnityEngine
{
  public struct Vector2
  {
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
    public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    public override string ToString() { return "(" + x + ", " + y + ")"; }
  }

  public struct Vector3
  {
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public Vector3(float x, float y) : this(x, y, 0f) {}
    public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
    public static Vector3 one { get { return new Vector3(1, 1, 1); } }
    public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
    public static Vector3 up { get { return new Vector3(0, 1, 0); } }
    public static Vector3 right { get { return new Vector3(1, 0, 0); } }
    public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
    /// <summary>
    /// Any length above zero is divided out here; Unity returns zero for vectors no longer than
    /// 1e-5.
    /// </summary>
    public Vector3 normalized { get { float m = magnitude; return m > 0 ? this / m : zero; } }
    public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
    public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
    public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    public static Vector3 operator *(float d, Vector3 a) { return a * d; }
    public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
    public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).magnitude < 1e-5f; }
    public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
    public override bool Equals(object o) { return o is Vector3 && this == (Vector3)o; }
    public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode(); }
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
    public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
    public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
  }

  public struct Quaternion
  {
    // Kept as Euler angles: nothing here renders or composes rotations.
    public Vector3 eulerAngles;
    public static Quaternion identity { get { return new Quaternion(); } }
    public static Quaternion Euler(float x, float y, float z) { return new Quaternion { eulerAngles = new Vector3(x, y, z) }; }
    public static Quaternion Euler(Vector3 e) { return new Quaternion { eulerAngles = e }; }
  }

  public struct Color
  {
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public Color(float r, float g, float b) : this(r, g, b, 1f) {}
    public static Color white { get { return new Color(1, 1, 1); } }
    public static Color black { get { return new Color(0, 0, 0); } }
    public static Color grey { get { return new Color(0.5f, 0.5f, 0.5f); } }
    public static Color gray { get { return grey; } }
    public static Color clear { get { return new Color(0, 0, 0, 0); } }
    public static Color red { get { return new Color(1, 0, 0); } }
    public static Color green { get { return new Color(0, 1, 0); } }
    public static Color operator *(Color c, float d) { return new Color(c.r * d, c.g * d, c.b * d, c.a * d); }
    public static Color operator /(Color c, float d) { return new Color(c.r / d, c.g / d, c.b / d, c.a / d); }
    public static Color Lerp(Color x, Color y, float t)
    {
      t = Mathf.Clamp01(t);
      return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
    }
    public override string ToString() { return "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")"; }
  }

  public struct Rect
  {
    public float x, y, width, height;
    public Rect(float x, float y, float w, float h) { this.x = x; this.y = y; width = w; height = h; }
  }

  public struct Bounds
  {
    public Vector3 center, extents;
    public Vector3 size { get { return extents * 2f; } }
  }

  public struct Ray
  {
    public Vector3 origin, direction;
  }

  public struct RaycastHit
  {
    public Collider collider;
    public Vector3 point;
    public Transform transform { get { return collider != null ? collider.transform : null; } }
  }

  public static class Mathf
  {
    public const float PI = (float)Math.PI;
    public static float Sin(float f) { return (float)Math.Sin(f); }
    public static float Cos(float f) { return (float)Math.Cos(f); }
    public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
    public static float Abs(float f) { return Math.Abs(f); }
    public static int Abs(int i) { return Math.Abs(i); }
    public static int Min(int a, int b) { return Math.Min(a, b); }
    public static float Min(float a, float b) { return Math.Min(a, b); }
    public static int Max(int a, int b) { return Math.Max(a, b); }
    public static float Max(float a, float b) { return Math.Max(a, b); }
    public static int Clamp(int v, int min, int max) { return v < min ? min : v > max ? max : v; }
    public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
    public static float Clamp01(float v) { return Clamp(v, 0f, 1f); }
    public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
    public static float Round(float f) { return (float)Math.Round(f); }
    public static int RoundToInt(float f) { return (int)Math.Round(f); }
    public static int FloorToInt(float f) { return (int)Math.Floor(f); }
    public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
    /// <summary>
    /// A fixed absolute tolerance of 1e-6 here, so large values almost never compare equal; Unity
    /// scales its tolerance with the larger of the two magnitudes.
    /// </summary>
    public static bool Approximately(float a, float b) { return Math.Abs(a - b) < 1e-6f; }
  }

  public static class Random
  {
    static readonly System.Random _random = new System.Random();
    public static int Range(int min, int max) { return max <= min ? min : _random.Next(min, max); }
    /// <summary>
    /// NextDouble stays below 1, so max itself is never returned; Unity's float Range includes both
    /// ends.
    /// </summary>
    public static float Range(float min, float max) { return min + (float)_random.NextDouble() * (max - min); }
    /// <summary>
    /// Never 1 here for the same reason, while Unity's value range includes 1.
    /// </summary>
    public static float value { get { return (float)_random.NextDouble(); } }
  }
}
