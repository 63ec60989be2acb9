/*
 * Plain stand-in for Unity's rendering and audio (not the engine): an orthographic camera, sprites
 * and renderers that only hold what they would draw, immediate-mode GL and GUI calls recorded for
 * the host to print, and audio sources that keep their volume and the names of clips played.
 */
using System.Collections.Generic;

namespace UnityEngine {
	public class Camera : Behaviour {
		public float orthographicSize = 5f;

		public static Camera main {
			get { return All().Find(c => c.tag == "MainCamera"); }
		}

		internal static List<Camera> All() {
			List<Camera> list = new List<Camera>();
			foreach (GameObject go in Engine.objects) {
				Camera c = go.GetComponent<Camera>();
				if (c != null && Engine.Runs(c)) {
					list.Add(c);
				}
			}
			return list;
		}

		float UnitsPerPixel {
			get { return 2 * orthographicSize / Screen.height; }
		}

		public Vector3 ScreenToWorldPoint(Vector3 p) {
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p) {
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) / UnitsPerPixel + Screen.width / 2f, (p.y - c.y) / UnitsPerPixel + Screen.height / 2f, p.z - c.z);
		}
	}

	public class Sprite : Object {
	}

	public class Renderer : Behaviour {
	}

	public class SpriteRenderer : Renderer {
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class LineRenderer : Renderer {
		public Vector3[] positions = new Vector3[2];
		public Color startColor = Color.white, endColor = Color.white;

		public void SetPosition(int index, Vector3 position) {
			positions[index] = position;
		}

		public void SetColors(Color start, Color end) {
			startColor = start;
			endColor = end;
		}
	}

	public class Shader : Object {
	}

	public class Material : Object {
		public Shader shader = new Shader();

		public Material(string contents) {
		}

		public bool SetPass(int pass) {
			// Always reports success, while Unity returns false when the pass cannot be used for
			// rendering.
			return true;
		}
	}

	/// <summary>Records the coloured quads and lines drawn this frame, in world units.</summary>
	public static class GL {
		public const int QUADS = 7, LINES = 1;

		public class Shape {
			public int mode;
			public UnityEngine.Color color;
			public List<Vector3> vertices = new List<Vector3>();
		}

		public static readonly List<Shape> records = new List<Shape>();
		static readonly Stack<Matrix4x4> stack = new Stack<Matrix4x4>();
		static Matrix4x4 matrix = Identity;
		static int mode;
		static Color color = UnityEngine.Color.white;

		static Matrix4x4 Identity {
			get { return Matrix4x4.TRS(Vector3.zero, new Quaternion(), Vector3.one); }
		}

		public static void PushMatrix() {
			stack.Push(matrix);
		}

		public static void PopMatrix() {
			matrix = stack.Count > 0 ? stack.Pop() : Identity;
		}

		public static void MultMatrix(Matrix4x4 m) {
			// Keeps only translation and scale, unlike Unity's GL.MultMatrix, which multiplies the
			// whole matrix, so any rotation in m is dropped.
			matrix = Matrix4x4.TRS(matrix.MultiplyPoint(m.translation), new Quaternion(), new Vector3(matrix.scale.x * m.scale.x, matrix.scale.y * m.scale.y, matrix.scale.z * m.scale.z));
		}

		public static void Begin(int m) {
			mode = m;
		}

		/// <summary>
		/// Ends nothing here; Vertex3 closes shapes by vertex count instead, so drawing can carry
		/// on without a matching Begin.
		/// </summary>
		public static void End() {
		}

		public static void Color(UnityEngine.Color c) {
			color = c;
		}

		public static void Vertex3(float x, float y, float z) {
			int perShape = mode == QUADS ? 4 : 2;
			Shape last = records.Count > 0 ? records[records.Count - 1] : null;
			if (last == null || last.vertices.Count == perShape || last.mode != mode) {
				last = new Shape { mode = mode, color = color };
				records.Add(last);
			}
			last.vertices.Add(matrix.MultiplyPoint(new Vector3(x, y, z)));
		}
	}

	public enum TextAnchor { MiddleCenter }

	public enum FontStyle { Normal, Bold }

	public class GUIStyleState {
		public Color textColor;
	}

	public class GUIContent {
		public static readonly GUIContent none = new GUIContent("");
		public string text;

		public GUIContent(string text) {
			this.text = text;
		}
	}

	public class GUIStyle {
		public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState();
		public bool wordWrap;
		public TextAnchor alignment;
		public FontStyle fontStyle;
		public int fontSize = 12;

		/// <summary>Approximate: a fixed width per character and one line's height.</summary>
		public Vector2 CalcSize(GUIContent content) {
			return new Vector2(content.text.Length * fontSize * 0.6f, fontSize * 1.2f);
		}
	}

	public enum EventType {
		Repaint,
	}

	/// <summary>The stand-in sends OnGUI once a frame, as the repaint event.</summary>
	public class Event {
		public static readonly Event current = new Event();
		public EventType type = EventType.Repaint;
	}

	/// <summary>Labels drawn in OnGUI are recorded for the host; boxes and groups draw nothing.</summary>
	public static class GUI {
		public static Color color = Color.white;
		public static readonly List<string> labels = new List<string>();

		public static void Label(Rect position, GUIContent content, GUIStyle style) {
			labels.Add(content.text);
		}

		public static void Box(Rect position, GUIContent content) {
		}

		public static void BeginGroup(Rect position) {
		}

		public static void EndGroup() {
		}
	}

	public class AudioClip : Object {
	}

	public class AudioSource : Behaviour {
		public float volume = 1f;
		public static readonly List<string> played = new List<string>();

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) {
			played.Add(clip != null ? clip.name : "(none)");
		}
	}
}
