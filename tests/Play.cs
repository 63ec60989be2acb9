/*
 * Test helper: each test plays in a fresh copy of Assets/ (so saved levels stay out of the repo),
 * boots the host and types commands as a player would. Tests run one at a time: the engine
 * stand-in is global.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Play : IDisposable {
	static readonly string repo = FindRepo(AppContext.BaseDirectory);
	protected readonly string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	protected Play() {
		foreach (string file in Directory.GetFiles(Path.Combine(repo, "Assets"), "*", SearchOption.AllDirectories)) {
			string copy = Path.Combine(dir, Path.GetRelativePath(repo, file));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(file, copy);
		}
		Directory.SetCurrentDirectory(dir);
	}

	public void Dispose() {
		Directory.SetCurrentDirectory(repo);
		Directory.Delete(dir, true);
		Assert.Equal(0, Debug.errors);
	}

	static string FindRepo(string from) {
		return File.Exists(Path.Combine(from, "Game.sln")) ? from : FindRepo(Path.GetDirectoryName(from.TrimEnd('/')));
	}

	protected static string Run(params string[] lines) {
		return string.Concat(lines.Select(Host.Run));
	}

	/// <summary>Boots the game and picks a level from the main menu.</summary>
	protected static void Choose(string level) {
		Host.Boot("Game");
		Run("frames 3", "press " + level, "frames 2");
	}

	/// <summary>
	/// Writes an ASCII map (top row first) as the default level and opens it in level1.
	/// '#' wall, 'D' door (2 s lock), 'E' entrance, 'V' vent, 'X' exit, '$' valuable (worth 10).
	/// </summary>
	protected void Map(int budget, float stageTime, float spawn, params string[] rows) {
		StringBuilder walls = new StringBuilder(), doors = new StringBuilder(), entrances = new StringBuilder(), exits = new StringBuilder(), valuables = new StringBuilder();
		for (int r = 0; r < rows.Length; r++) {
			for (int x = 0; x < rows[r].Length; x++) {
				string at = "{\"x\":" + x + ",\"y\":" + (rows.Length - 1 - r);
				switch (rows[r][x]) {
					case '#': walls.Append(at + "},"); break;
					case 'D': doors.Append(at + ",\"cost\":2},"); break;
					case 'E': entrances.Append(at + ",\"type\":\"door\"},"); break;
					case 'V': entrances.Append(at + ",\"type\":\"vent\"},"); break;
					case 'X': exits.Append(at + "},"); break;
					case '$': valuables.Append(at + ",\"worth\":10,\"description\":\"Vase\"},"); break;
				}
			}
		}
		string stage = "{\"time\":" + stageTime + ",\"vents\":false,\"spawn_timer\":" + spawn + "}";
		Func<StringBuilder, string> list = b => "[" + b.ToString().TrimEnd(',') + "]";
		File.WriteAllText(Path.Combine("Assets", "Resources", "Levels", "smallLevel.json"),
			"{\"name\":\"Test\",\"width\":" + rows[0].Length + ",\"height\":" + rows.Length + ",\"budget\":" + budget
			+ ",\"stages\":[" + stage + "," + stage + "," + stage + "],\"walls\":" + list(walls) + ",\"doors\":" + list(doors)
			+ ",\"entrances\":" + list(entrances) + ",\"exits\":" + list(exits) + ",\"valuables\":" + list(valuables) + "}");
		// A boot clears the error count, so what was logged before it is checked here.
		Assert.Equal(0, Debug.errors);
		Host.Boot("level1");
	}

	/// <summary>Runs frames until the condition holds; false when it never did within max frames.</summary>
	protected static bool Until(Func<bool> condition, int max = 900) {
		for (int i = 0; i < max; i++) {
			if (condition()) {
				return true;
			}
			Engine.Frame();
		}
		return condition();
	}

	protected static Tile At(int x, int y) {
		return Level.instance.GetTile(x, y);
	}

	protected static bool Active(string name) {
		return Engine.Objects.Any(go => go.name == name && go.activeInHierarchy);
	}
}
