// Engine stand-in: the Unity engine's plain value types and services (math, input, saved settings,
// random numbers, sound, particles, meshes, UI), with only what the game's scripts call. Nothing is
// drawn or played; the host sets the input and the network.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 up { get { return new Vector3(0, 1, 0); } }
		public static Vector3 right { get { return new Vector3(1, 0, 0); } }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
		public Vector3 normalized { get { var m = magnitude; return m > 1e-5f ? this / m : zero; } }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator *(float d, Vector3 a) { return a * d; }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
		public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
		public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
	}

	// Euler angles in degrees, applied in the engine's order: z, then x, then y.
	public struct Quaternion
	{
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }
		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}
		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			var u = new Vector3(q.x, q.y, q.z);
			var t = Vector3.Cross(u, v) * 2;
			return v + t * q.w + Vector3.Cross(u, t);
		}
		public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }
		static Quaternion Axis(Vector3 axis, float degrees)
		{
			double h = degrees * Math.PI / 360;
			float s = (float)Math.Sin(h);
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(h));
		}
		public static Quaternion Euler(float x, float y, float z) { return Axis(Vector3.up, y) * Axis(Vector3.right, x) * Axis(Vector3.forward, z); }
		// The rotation whose forward is the given direction, with no roll.
		public static Quaternion LookRotation(Vector3 forward)
		{
			var f = forward.normalized;
			return Euler((float)(-Math.Asin(f.y) * 180 / Math.PI), (float)(Math.Atan2(f.x, f.z) * 180 / Math.PI), 0);
		}
		public Vector3 eulerAngles
		{
			get
			{
				double sx = Math.Max(-1, Math.Min(1, -2 * (y * z - w * x)));
				return new Vector3(Wrap(Math.Asin(sx)), Wrap(Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y))), Wrap(Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));
			}
		}
		static float Wrap(double radians)
		{
			float a = (float)(radians * 180 / Math.PI) % 360;
			return a < 0 ? a + 360 : a;
		}
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color red { get { return new Color(1, 0, 0); } }
		public static Color yellow { get { return new Color(1, 0.92f, 0.016f); } }
		public static Color green { get { return new Color(0, 1, 0); } }
		public static Color white { get { return new Color(1, 1, 1); } }
		public static Color Lerp(Color a, Color b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}
	}

	public static class Mathf
	{
		public const float Deg2Rad = (float)(Math.PI / 180);
		public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
		public static float Clamp01(float value) { return Clamp(value, 0, 1); }
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
		public static float Abs(float f) { return Math.Abs(f); }
		public static float Round(float f) { return (float)Math.Round(f); }
	}

	public static class Random
	{
		/// <summary>
		/// A fixed seed of 0 makes every run produce the same numbers, unlike Unity, which seeds
		/// differently at each start.
		/// </summary>
		static System.Random source = new System.Random(0);
		public static void InitState(int seed) { source = new System.Random(seed); }
		// The max is excluded.
		public static int Range(int min, int max) { return max > min ? source.Next(min, max) : min; }
		public static float Range(float min, float max) { return min + (float)source.NextDouble() * (max - min); }
	}

	public enum KeyCode { Space, UpArrow, W }

	// The host sets the axes and keys; GetKeyUp is true in the frame after the key is let go.
	public static class Input
	{
		static Dictionary<string, float> axes = new Dictionary<string, float>();
		static HashSet<KeyCode> held = new HashSet<KeyCode>(), released = new HashSet<KeyCode>();
		public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0; }
		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return released.Contains(key); }
		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
		public static void SetKey(KeyCode key, bool down)
		{
			if (down)
				held.Add(key);
			else if (held.Remove(key))
				released.Add(key);
		}
		internal static void EndFrame() { released.Clear(); }
		internal static void Reset()
		{
			axes.Clear();
			held.Clear();
			released.Clear();
		}
	}

	// Kept in memory for the run.
	public static class PlayerPrefs
	{
		/// <summary>
		/// Nothing is written to disk here, unlike Unity.
		/// </summary>
		static Dictionary<string, object> values = new Dictionary<string, object>();
		public static int GetInt(string key) { object v; return values.TryGetValue(key, out v) && v is int ? (int)v : 0; }
		public static string GetString(string key) { object v; return values.TryGetValue(key, out v) && v is string ? (string)v : ""; }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static void SetString(string key, string value) { values[key] = value; }
		public static void DeleteAll() { values.Clear(); }
	}

	public static class Debug
	{
		/// <summary>
		/// Draws nothing in this stub.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
	}

	// Reaches no network: it completes at once, with an error unless the host says the network is up.
	public class WWW
	{
		public string error;
		public WWW(string url)
		{
			if (!Engine.NetworkUp)
				error = "Could not resolve host: " + url;
		}
	}

	public class AudioSource : Behaviour
	{
		public float pitch = 1;
		public float volume = 1;
		public bool isPlaying;
		/// <summary>
		/// Only sets the flag, and no sound is played.
		/// </summary>
		public void Play() { isPlaying = true; }
	}

	public class ParticleSystem : Component
	{
		public float startSpeed;
		public int particleCount;
		/// <summary>
		/// Only counts the particles, and nothing is emitted or shown.
		/// </summary>
		public void Emit(int count) { particleCount += count; }
	}

	public class Mesh : Object
	{
		Vector3[] points = new Vector3[0];
		public Vector3[] vertices { get { return (Vector3[])points.Clone(); } set { points = (Vector3[])value.Clone(); } }
		/// <summary>
		/// Both of these do nothing here, because the mesh has no bounds or normals to recompute.
		/// </summary>
		public void RecalculateBounds() { }
		public void RecalculateNormals() { }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		Mesh own;
		// The object's own copy of the shared mesh, made on first read.
		public Mesh mesh
		{
			get
			{
				if ((object)own == null)
					own = new Mesh { name = sharedMesh.name + " Instance", vertices = sharedMesh.vertices };
				return own;
			}
		}
	}

	public class Material : Object
	{
		public Color color = Color.white;
	}

	public class Renderer : Component
	{
		public Material material = new Material();
	}

	public class MeshRenderer : Renderer { }

	public class Sprite : Object { }
}

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text = "";
	}

	public class Image : Behaviour
	{
		public Color color = Color.white;
		public Sprite sprite;
	}
}
