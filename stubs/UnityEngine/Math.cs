/*
 * Plain stand-in for the Unity engine (not the engine): vectors, colours, rectangles, matrices,
 * Mathf and a seeded Random, with only the members the scripts and the host call.
 */
using System;

namespace UnityEngine {
	public struct Vector2 {
		public float x, y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero {
			get { return new Vector2(0, 0); }
		}

		public float magnitude {
			get { return (float)Math.Sqrt(x * x + y * y); }
		}

		public Vector2 normalized {
			get {
				float m = magnitude;
				return m > 1e-5f ? new Vector2(x / m, y / m) : zero;
			}
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
		public static bool operator ==(Vector2 a, Vector2 b) { return (a - b).magnitude < 1e-5f; }
		public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }

		public override bool Equals(object other) {
			return other is Vector2 v && x == v.x && y == v.y;
		}

		public override int GetHashCode() {
			return x.GetHashCode() ^ (y.GetHashCode() << 2);
		}

		public override string ToString() {
			return string.Format("({0:0.00}, {1:0.00})", x, y);
		}
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero {
			get { return new Vector3(0, 0, 0); }
		}

		public static Vector3 one {
			get { return new Vector3(1, 1, 1); }
		}

		public float magnitude {
			get { return (float)Math.Sqrt(x * x + y * y + z * z); }
		}

		public void Normalize() {
			float m = magnitude;
			this = m > 1e-5f ? this / m : zero;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
		// Unity's approximate equality: closer than 1e-5.
		public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).magnitude < 1e-5f; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

		public override bool Equals(object other) {
			return other is Vector3 v && x == v.x && y == v.y && z == v.z;
		}

		public override int GetHashCode() {
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
		}

		public override string ToString() {
			return string.Format("({0:0.00}, {1:0.00}, {2:0.00})", x, y, z);
		}
	}

	/// <summary>Holds Euler angles only; nothing here rotates.</summary>
	public struct Quaternion {
		public Vector3 eulerAngles;

		public Quaternion(Vector3 euler) {
			eulerAngles = euler;
		}
	}

	/// <summary>Translation and scale; the rotation is carried but not applied.</summary>
	public struct Matrix4x4 {
		public Vector3 translation, scale;

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) {
			return new Matrix4x4 { translation = pos, scale = s };
		}

		public Vector3 MultiplyPoint(Vector3 p) {
			return new Vector3(p.x * scale.x, p.y * scale.y, p.z * scale.z) + translation;
		}
	}

	public struct Color {
		public float r, g, b, a;

		public Color(float r, float g, float b, float a = 1f) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white { get { return new Color(1, 1, 1); } }
		public static Color red { get { return new Color(1, 0, 0); } }
		public static Color green { get { return new Color(0, 1, 0); } }
		public static Color yellow { get { return new Color(1, 0.92f, 0.016f); } }

		public override string ToString() {
			return string.Format("RGBA({0:0.00}, {1:0.00}, {2:0.00}, {3:0.00})", r, g, b, a);
		}
	}

	public struct Rect {
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) {
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	public static class Mathf {
		public const float PI = (float)Math.PI;

		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int i) { return Math.Abs(i); }
		public static float Min(float a, float b) { return Math.Min(a, b); }
		public static int Min(int a, int b) { return Math.Min(a, b); }
		public static float Max(float a, float b) { return Math.Max(a, b); }
		public static int Max(int a, int b) { return Math.Max(a, b); }
		public static float Sign(float f) { return f >= 0 ? 1f : -1f; }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Clamp(float value, float min, float max) { return Math.Max(min, Math.Min(max, value)); }
		// Unity rounds halves to even.
		public static int RoundToInt(float f) { return (int)Math.Round(f, MidpointRounding.ToEven); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
	}

	/// <summary>Seeded, so runs repeat.</summary>
	public static class Random {
		static System.Random generator = new System.Random(0);

		public static int seed {
			set { generator = new System.Random(value); }
		}

		public static float value {
			get { return (float)generator.NextDouble(); }
		}

		// The maximum is excluded, as in Unity's integer Range.
		public static int Range(int min, int max) {
			return max <= min ? min : generator.Next(min, max);
		}
	}
}
