/*
 * Checks how the game starts: the main menu's level buttons, loading a level chosen from the menu,
 * and building the default level straight from its JSON file.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests : Play {
	[Fact]
	public void StartReachesTheMenuWithOneButtonPerLevelThreeToARow() {
		// Two extra level files make four levels in all, so the menu should show three buttons on
		// the first row and one on the second.
		foreach (string name in new[] { "a", "b" }) {
			File.WriteAllText(Path.Combine("Assets", "Resources", "Levels", name + ".json"), "{\"name\":\"Level " + name + "\"}");
		}
		Host.Boot("Game");
		string shown = Run("frames 3", "show");
		Assert.Contains("Scene MainMenu", shown);
		Assert.Contains("[Level a]   [Level b]   [Corner Office]\n[Small Office]\n", shown);
	}

	[Fact]
	public void TheMenuLoadsTheChosenLevel() {
		Choose("Corner Office");
		string shown = Run("show");
		Assert.Contains("Scene level1", shown);
		// Each map row is printed below a right-aligned row number, with the top row first.
		Assert.Contains(" 11 ##################\n 10 #.......#......V.#\n", shown);
		Assert.Contains("  8 #.......D.....$..#\n", shown);
		Assert.Contains("Budget / 400", shown);
		Assert.Contains("It's your job to protect this place", shown);
	}

	[Fact]
	public void ALevelIsBuiltFromItsJson() {
		// Booting level1 directly skips the menu and loads the default level file, which is 14 by
		// 10 with a budget of 400.
		Host.Boot("level1");
		Level level = Level.instance;
		Assert.Equal((14, 10, 400), (level.width, level.height, level.Budget));
		Assert.False(At(0, 9).passable);
		Assert.True(At(7, 3).isDoor && At(7, 3).passable && !At(7, 3).Unlocked);
		Assert.Equal(4f, At(7, 3).Cost);
		Assert.Equal(new[] { "door", "vent" }, level.GetEntrances().ConvertAll(e => e.type));
		Assert.Equal("vent", At(12, 8).feature.sprite.name);
		Assert.Equal(At(4, 0), level.GetExits()[0]);
		Assert.Equal(new[] { 45, 30, 25 }, level.GetValuables().ConvertAll(v => v.worth));
		Assert.Equal("Prototype laptop", At(11, 2).valuable.description);

		// After a guard is placed and Start is pressed, the level time reads 40.
		Run("click 3 3", "press Guard", "press Start");
		Assert.Equal(40f, level.GetTime());
	}
}
