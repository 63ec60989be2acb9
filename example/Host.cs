/*
 * The host's part: plays Unity's role for the game. It loads a scene, runs frames and carries out
 * the typed commands (see README), printing the running scene as text with `show`.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Host {
	static readonly Dictionary<string, char> glyphs = new Dictionary<string, char> {
		{ "vent", 'V' }, { "valuable", '$' }, { "guard", 'G' }, { "terminalguard", 'g' }, { "ghost", '&' },
		{ "terminal", 'T' }, { "camera", 'C' }, { "intruder", 'I' }, { "alert", '!' }, { "PathNode", 'o' },
		{ "sight_node", '*' }, { "path_left", '<' }, { "path_right", '>' }, { "path_up", '^' }, { "path_down", 'v' },
		{ "entrance", 'E' }, { "exit", 'X' },
	};

	public static void Boot(string scene) {
		Engine.Reset();
		Level.levelData = null;
		Scenes.Register();
		Engine.LoadScene(scene);
	}

	/// <summary>Carries out one typed command and returns what it prints.</summary>
	public static string Run(string line) {
		int hash = line.IndexOf('#');
		string[] words = (hash >= 0 ? line.Substring(0, hash) : line).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) {
			return "";
		}
		float[] n = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : 0).ToArray();
		switch (words[0]) {
			case "frames":
				Frames(n.Length > 0 ? (int)n[0] : 1);
				return "";
			case "show":
				return Show();
			case "press":
				return Press(string.Join(" ", words.Skip(1)));
			case "click":
			case "rclick":
				Click(words[0] == "click" ? 0 : 1, () => TileOnScreen(n[0], n[1]));
				return "";
			case "drag":
				Drag(() => TileOnScreen(n[0], n[1]), () => TileOnScreen(n[2], n[3]));
				return "";
			case "hover":
				Input.mousePosition = TileOnScreen(n[0], n[1]);
				Frames(1);
				return "";
			case "mclick":
				Click(0, () => new Vector3(n[0], n[1], 0));
				return "";
			case "key":
				string[] keys = words[1].Split('+').Select(k => k.Replace('_', ' ')).ToArray();
				foreach (string k in keys) {
					Input.SetKey(k, true);
				}
				Frames(n.Length > 1 ? (int)n[1] : 1);
				foreach (string k in keys) {
					Input.SetKey(k, false);
				}
				Frames(1);
				return "";
		}
		return "Unknown command: " + words[0] + "\n";
	}

	static void Frames(int count) {
		for (int i = 0; i < count; i++) {
			Engine.Frame();
		}
	}

	/// <summary>The screen pixel over the centre of tile X,Y.</summary>
	static Vector3 TileOnScreen(float x, float y) {
		return Camera.main.WorldToScreenPoint(new Vector3((x + 0.5f) * Tile.size, (y + 0.5f) * Tile.size, 0));
	}

	// The mouse moves there for a frame first; the spot is taken again after it, as a scene's
	// first frame may still move the camera.
	static void Click(int button, Func<Vector3> at) {
		Input.mousePosition = at();
		Frames(1);
		Input.mousePosition = at();
		Input.SetMouseButton(button, true);
		Frames(1);
		Input.SetMouseButton(button, false);
		Frames(1);
	}

	static void Drag(Func<Vector3> start, Func<Vector3> end) {
		Input.mousePosition = start();
		Frames(1);
		Vector3 from = start(), to = end();
		Input.mousePosition = from;
		Input.SetMouseButton(0, true);
		Frames(1);
		for (int step = 1; step <= 10; step++) {
			Input.mousePosition = from + (to - from) * (step / 10f);
			Frames(1);
		}
		Input.SetMouseButton(0, false);
		Frames(1);
	}

	static IEnumerable<T> Live<T>() where T : Component {
		return Engine.Objects.Where(go => go.activeInHierarchy).Select(go => go.GetComponent<T>()).Where(c => c != null);
	}

	/// <summary>The button's own label: a Text directly under it, else its name.</summary>
	static string LabelOf(Button button) {
		Text text = Live<Text>().FirstOrDefault(t => t.transform.parent == button.transform);
		return text != null ? text.text : button.name;
	}

	static string Press(string name) {
		foreach (Button button in Live<Button>()) {
			if (button.enabled && (button.name == name || LabelOf(button) == name)) {
				if (!button.interactable) {
					return "Button " + name + " is disabled\n";
				}
				button.onClick.Invoke();
				return "";
			}
		}
		return "No button " + name + "\n";
	}

	public static string Show() {
		StringBuilder text = new StringBuilder();
		Camera cam = Camera.main;
		text.Append("Scene " + Engine.SceneName);
		if (cam != null) {
			text.AppendFormat(CultureInfo.InvariantCulture, ", camera at ({0:0.00}, {1:0.00})", cam.transform.position.x, cam.transform.position.y);
		}
		text.AppendLine();
		ShowMap(text);
		foreach (LineRenderer line in Live<LineRenderer>().Where(l => l.startColor.a > 0)) {
			Func<Vector3, string> tile = p => "(" + Mathf.FloorToInt(p.x / Tile.size) + ", " + Mathf.FloorToInt(p.y / Tile.size) + ")";
			text.AppendLine("Catch line: " + tile(line.positions[0]) + " to " + tile(line.positions[1]));
		}
		ShowUI(text);
		if (GUI.labels.Count > 0) {
			text.AppendLine("GUI: " + string.Join(" | ", GUI.labels));
		}
		if (AudioSource.played.Count > 0) {
			text.AppendLine("Sounds: " + string.Join(", ", AudioSource.played));
			AudioSource.played.Clear();
		}
		List<AudioSource> music = Live<AudioSource>().ToList();
		if (music.Count > 0) {
			text.AppendLine("Music: " + string.Join(", ", music.Select(a => a.name + " " + a.volume.ToString("0.00", CultureInfo.InvariantCulture))));
		}
		ShowMinimap(text);
		return text.ToString();
	}

	static char Glyph(SpriteRenderer r) {
		Color c = r.color;
		switch (r.sprite.name) {
			case "floor":
				return c.g < 0.5f && c.r > 0.5f ? '@' : c.r < 0.5f ? ',' : '.';
			case "wall":
				return c.b > 0.5f ? '#' : c.a < 1f ? 'd' : 'D';
		}
		char glyph;
		return glyphs.TryGetValue(r.sprite.name, out glyph) ? glyph : '\0';
	}

	/// <summary>One character a tile: the front-most visible sprite (lowest z, later ones on ties).</summary>
	static void ShowMap(StringBuilder text) {
		Dictionary<(int, int), (float z, char glyph)> cells = new Dictionary<(int, int), (float, char)>();
		foreach (SpriteRenderer r in Live<SpriteRenderer>()) {
			if (!r.enabled || r.sprite == null || r.color.a <= 0) {
				continue;
			}
			Vector3 p = r.transform.position;
			(int, int) cell = (Mathf.RoundToInt(p.x / Tile.size), Mathf.RoundToInt(p.y / Tile.size));
			if (r.sprite.name == "selector") {
				text.AppendLine("Selected tile: " + cell);
				continue;
			}
			char glyph = Glyph(r);
			// A route arrow sits under the node marker on the same tile.
			float z = "<>^v".IndexOf(glyph) >= 0 ? p.z + 0.01f : p.z;
			if (glyph != '\0' && (!cells.ContainsKey(cell) || z <= cells[cell].z)) {
				cells[cell] = (z, glyph);
			}
		}
		if (cells.Count == 0) {
			return;
		}
		int minX = cells.Keys.Min(k => k.Item1), maxX = cells.Keys.Max(k => k.Item1);
		int minY = cells.Keys.Min(k => k.Item2), maxY = cells.Keys.Max(k => k.Item2);
		for (int y = maxY; y >= minY; y--) {
			text.Append(y.ToString().PadLeft(3) + " ");
			for (int x = minX; x <= maxX; x++) {
				text.Append(cells.TryGetValue((x, y), out var cell) ? cell.glyph : ' ');
			}
			text.AppendLine();
		}
		text.Append("    ");
		for (int x = minX; x <= maxX; x++) {
			text.Append((char)('0' + ((x % 10) + 10) % 10));
		}
		text.AppendLine();
	}

	/// <summary>Active texts and buttons, a line for each screen row, top first.</summary>
	static void ShowUI(StringBuilder text) {
		List<(Vector3 at, string item)> items = new List<(Vector3, string)>();
		foreach (Button b in Live<Button>()) {
			Image image = b.GetComponent<Image>();
			bool labelled = Live<Text>().Any(t => t.transform.parent == b.transform);
			if (b.enabled && (labelled || (image != null && image.sprite != null))) {
				string sprite = !labelled && image.sprite != null ? " " + image.sprite.name : "";
				items.Add((b.transform.position, "[" + LabelOf(b) + sprite + "]" + (b.interactable ? "" : " (disabled)")));
			}
		}
		foreach (Text t in Live<Text>()) {
			Transform parent = t.transform.parent;
			if (t.enabled && t.text != "" && (parent == null || parent.GetComponent<Button>() == null)) {
				items.Add((t.transform.position, t.text.Replace("\n", " / ")));
			}
		}
		// Short items of a row share a line; a long text takes a line of its own.
		foreach (var row in items.GroupBy(i => Mathf.RoundToInt(i.at.y)).OrderByDescending(g => g.Key)) {
			foreach (var line in row.OrderBy(i => i.at.x).GroupBy(i => i.item.Length < 40)) {
				text.AppendLine(line.Key ? string.Join("   ", line.Select(i => i.item)) : string.Join("\n", line.Select(i => i.item)));
			}
		}
	}

	/// <summary>The minimap's quads as letters, and the camera's frame in minimap tiles.</summary>
	static void ShowMinimap(StringBuilder text) {
		List<GL.Shape> quads = GL.records.Where(s => s.mode == GL.QUADS).ToList();
		if (quads.Count == 0) {
			return;
		}
		float size = quads[0].vertices[2].x - quads[0].vertices[0].x;
		Vector3 origin = quads[0].vertices[0];
		Dictionary<(int, int), char> grid = new Dictionary<(int, int), char>();
		foreach (GL.Shape q in quads) {
			Color c = q.color;
			char letter = c.r > 0.9f && c.g > 0.9f ? 'Y' : c.r > 0.9f ? 'R' : c.g > 0.9f ? 'G' : c.b > 0.5f ? 'W' : '.';
			grid[(Mathf.RoundToInt((q.vertices[0].x - origin.x) / size), Mathf.RoundToInt((q.vertices[0].y - origin.y) / size))] = letter;
		}
		text.AppendLine("Minimap:");
		for (int y = grid.Keys.Max(k => k.Item2); y >= 0; y--) {
			text.Append("    ");
			for (int x = 0; x <= grid.Keys.Max(k => k.Item1); x++) {
				text.Append(grid.TryGetValue((x, y), out char letter) ? letter : ' ');
			}
			text.AppendLine();
		}
		List<Vector3> frame = GL.records.Where(s => s.mode == GL.LINES && s.color.b < 0.5f).SelectMany(s => s.vertices).ToList();
		if (frame.Count > 0) {
			Func<float, float, string> span = (lo, hi) => string.Format(CultureInfo.InvariantCulture, "{0:0.0}-{1:0.0}", lo, hi);
			text.AppendLine("Minimap view: x " + span((frame.Min(v => v.x) - origin.x) / size, (frame.Max(v => v.x) - origin.x) / size)
				+ ", y " + span((frame.Min(v => v.y) - origin.y) / size, (frame.Max(v => v.y) - origin.y) / size));
		}
	}
}
