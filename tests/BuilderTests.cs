/*
 * Drives the level builder, the camera and the music through host text commands, checking the
 * printed grid and game state after each run. The builder test paints a row of tiles, saves it to
 * the level file and boots the builder again to reload it. It then plays the level as level1 and
 * checks that the game scene lists it. The camera test pans with keys and drags, clamps at the
 * level edge and jumps to a minimap click. The music test follows the crossfade into a night and
 * back to edit mode.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class BuilderTests : Play {
	[Fact]
	public void TheBuilderPaintsSavesLoadsAndPlaysALevel() {
		Host.Boot("Builder");
		string empty = Run("frames 2", "show");
		Assert.Contains(" 14 ....................\n", empty);
		Assert.Contains("  0 @...................\n", empty);

		// From the cursor at (0, 0), left stays at the edge and shift+up lands on row 5. Each
		// letter then paints a tile and right steps on, and backspace clears the last one, so the
		// row reads #DEX$ followed by the cursor.
		Run("key left", "key left_shift+up", "key w", "key right", "key d", "key right", "key e", "key right", "key x",
			"key right", "key v", "key right", "key w", "key backspace");
		Assert.True(Camera.main.transform.position == new Vector3(3.2f, 3.2f, -10));
		Assert.Contains("  5 #DEX$@..............\n", Run("show"));
		Run("key s");
		string saved = File.ReadAllText(Path.Combine("Assets", "Resources", "Levels", "newlevel.json"));
		Assert.StartsWith("{\n    \"width\": 20,\n    \"height\": 15,", saved.Replace("\r", ""));

		// Booting again reloads the saved file: the painted row is kept but no longer shows the
		// cursor.
		Host.Boot("Builder");
		Assert.Contains("  5 #DEX$...............\n", Run("frames 2", "show"));
		Run("press Play", "frames 2");
		Assert.Equal("level1", Engine.SceneName);
		Assert.Equal(20, Level.instance.width);
		Assert.True(At(1, 5).isDoor && !At(0, 5).passable && At(4, 5).valuable != null);
		Assert.Equal(At(3, 5), Level.instance.GetExits()[0]);

		Host.Boot("Game");
		Assert.Contains("[newlevel]", Run("frames 3", "show"));
	}

	[Fact]
	public void TheCameraPansClampsAndFollowsTheMinimap() {
		Choose("Small Office");
		Run("key right 60");
		Assert.Equal(8.96f, Camera.main.transform.position.x, 3);
		Assert.Contains("Minimap view: x 3.6-14.0, y 0.0-13.3", Run("show"));
		Run("key a 20", "drag 2 2 4 2");
		Assert.Equal(8.96f - 2f - 1.28f, Camera.main.transform.position.x, 3);

		Run("click 3 3", "press Guard", "frames 1");
		string map = Run("show");
		Assert.Contains("Minimap:\n    WWWWWWWWWWWWWW\n    WY.....W.....W\n", map);
		Assert.Contains("    W..G.........W\n", map);
		Run("mclick 85 85");
		// A click 85 px in is 85 / (1024 / 6) ≈ 0.498 of the minimap, so the expected x is 0.498 ×
		// 14 × 0.64 ≈ 4.46 and y is 0.498 × 10 × 0.64 ≈ 3.19.
		Assert.Equal(85 / (1024 / 6f) * 14 * 0.64f, Camera.main.transform.position.x, 3);
		Assert.Equal(85 / (1024 / 6f) * 10 * 0.64f, Camera.main.transform.position.y, 3);
	}

	[Fact]
	public void TheMusicCrossfadesIntoTheNightAndBack() {
		Map(100, 3, 5, "#######", "E..$..X", "#######");
		Run("click 1 1", "press Guard", "press Rotate", "press Rotate", "press Start", "frames 15");
		Assert.Contains("Music: EditMusic 0.65, GameMusic 0.35", Run("show"));
		Run("frames 30");
		Assert.Contains("Music: EditMusic 0.00, GameMusic 1.00", Run("show"));
		Assert.True(Until(() => LevelUIManager.instance.EditMode, 120));
		Run("frames 45");
		Assert.Contains("Music: EditMusic 1.00, GameMusic 0.00", Run("show"));
	}
}
