/*
 * Runs nights through host commands and checks what intruders, guards, cameras, doors and the
 * stage flow do frame by frame. Most tests draw a small map, place a defence and press Start. They
 * then wait with Until for a condition and assert on tile contents, intruder positions, sounds and
 * the printed screen. The cases cover lock picking and theft ending in a loss, a capture and the
 * return of loot, a guard relocking a door, a camera calling its terminal guard, lit cones at
 * night, the speed buttons and the stages up to a win.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class NightTests : Play {
	// A closet at (1,3), a door at (2,1), a vent at (7,1) and the only valuable up an alcove.
	static readonly string[] corridor = {
		"###########",
		"#.##$######",
		"####.######",
		"E.D....V..X",
		"###########",
	};

	[Fact]
	public void IntrudersComeInPickTheLockAndStealTheValuable() {
		Map(100, 6, 6, corridor);
		Run("click 1 3", "press Guard", "press Start");
		HashSet<Intruder> seen = new HashSet<Intruder>();
		int frame = 0, waiting = -1, unlocked = -1;
		Assert.True(Until(() => {
			frame++;
			// Each intruder is checked only on the first frame it is seen, when it must stand on
			// the entry E at (0, 1).
			foreach (Intruder i in Level.instance.GetListOfIntruders().Where(i => seen.Add(i))) {
				Assert.Equal((0, 1), (i.x, i.y));
			}
			// waiting is the first frame an intruder stands at x 1, next to the door, and unlocked
			// is the frame the door opens. Their gap times the frame length is the time spent
			// picking the lock, about 2 s.
			if (waiting < 0 && seen.Any(i => i.x == 1)) {
				waiting = frame;
			}
			if (unlocked < 0 && At(2, 1).Unlocked) {
				unlocked = frame;
			}
			return Level.instance.Lost;
		}));
		Assert.InRange((unlocked - waiting) * Time.frameLength, 1.9f, 2.3f);
		Assert.Null(At(4, 3).valuable);
		Assert.Contains("Every valuable has been stolen. You lose!", Run("show"));
		Run("press Restart", "frames 1");
		Assert.Equal("MainMenu", Engine.SceneName);

		// A vent is the only way in, and this stage keeps vents shut: no one comes.
		Map(100, 1, 0.1f, "#####", "V.$.X", "#####");
		Run("click 1 1", "press Guard", "press Start");
		Assert.True(Until(() => LevelUIManager.instance.EditMode && Level.instance.Stage == 1, 90));
		Assert.Empty(Level.instance.GetListOfIntruders());
	}

	[Fact]
	public void AGuardCatchesWhatItSeesAndTheLootGoesBack() {
		Map(100, 6, 3, corridor);
		Run("click 8 1", "press Guard", "press Rotate", "press Rotate", "press Start");
		Intruder thief = null;
		// Waits for an intruder that is captured while carrying loot.
		Assert.True(Until(() => (thief = Level.instance.GetListOfIntruders().Find(i => i.IsCaptured() && i.loot != null)) != null));
		Assert.Equal(1, thief.y);
		Assert.InRange(thief.x, 5, 6);
		string caught = Run("frames 1", "show");
		Assert.Contains("Sounds: AlertSound", caught);
		// The pattern puts ! at x 8 of row 1, the tile of the guard that made the catch.
		Assert.Matches("  1 .{8}!", caught);
		Assert.Contains("Catch line: (8, 1) to (" + thief.x + ", 1)", caught);
		// 31 frames later the captured thief is hidden, and its loot is back at (4, 3) as the only
		// valuable.
		Run("frames 31");
		Assert.False(thief.gameObject.activeSelf);
		Assert.NotNull(At(4, 3).valuable);
		Assert.Single(Level.instance.GetValuables());
	}

	[Fact]
	public void AGuardPassingAnUnlockedDoorLocksIt() {
		Map(100, 6, 9, corridor);
		Run("click 5 1", "press Guard", "rclick 3 1");
		// The door is unlocked by hand before Start, so the wait passes only once the guard has
		// locked it again, which leaves a cost of 2.
		At(2, 1).Unlocked = true;
		Run("press Start");
		Assert.True(Until(() => !At(2, 1).Unlocked, 150));
		Assert.Equal(2f, At(2, 1).Cost);

		// The next night follows the route as changed in between.
		Assert.True(Until(() => LevelUIManager.instance.EditMode, 600));
		Guard guard = At(5, 1).guard;
		// Between nights the route gets a node at (6, 1), and the next night the guard walks
		// there.
		Run("click 5 1", "rclick 6 1", "press Start");
		Assert.True(Until(() => guard.x == 6, 150));
	}

	[Fact]
	public void ACameraSendsTheTerminalGuardWhichCatchesAndSitsAgain() {
		Map(200, 9, 20,
			"############",
			"#.##########",
			"#.##########",
			"#.######.###",
			"#.$........E",
			"##########X#");
		// The terminal at (1, 4) puts its guard at (1, 3), and the camera at (8, 2) is turned
		// three quarters before Start.
		Run("click 1 4", "press Terminal", "click 8 2", "press Camera", "press Rotate", "press Rotate", "press Rotate", "press Start");
		TerminalGuard guard = (TerminalGuard)At(1, 3).guard;
		Assert.True(Until(() => guard.x != 1 || guard.y != 3, 120));
		Assert.True(Until(() => Level.instance.GetListOfIntruders().Exists(i => i.IsCaptured()), 120));
		// By the time of the capture exactly one sound has played, the alert.
		Assert.Equal("AlertSound", AudioSource.played.Single());
		// The guard must end back on its seat at (1, 3) with an empty path, and the valuable at
		// (2, 1) must still be there.
		Assert.True(Until(() => guard.x == 1 && guard.y == 3 && guard.Path.Count == 0, 300));
		Assert.NotNull(At(2, 1).valuable);
	}

	[Fact]
	public void AtNightOnlyTheConesOfSightAreLit() {
		Choose("Small Office");
		Run("click 5 3", "press Guard", "frames 1");
		// A red channel above 0.5 counts as lit. In edit mode even a far tile is lit, but at night
		// (6, 3) beside the guard is lit while (8, 3) and (12, 8) are not.
		Assert.True(At(12, 8).floor.color.r > 0.5f);
		Run("press Start", "frames 2");
		Assert.True(At(6, 3).floor.color.r > 0.5f);
		Assert.True(At(8, 3).floor.color.r < 0.5f);
		Assert.True(At(12, 8).floor.color.r < 0.5f);
	}

	[Fact]
	public void SpeedButtonsPauseResumeAndStep() {
		Choose("Small Office");
		Run("click 5 3", "press Guard", "press Start", "press Faster", "press Faster", "press Faster");
		Assert.Contains("[Slower]   [Faster]   4x", Run("show"));
		// Pause shows 0x and freezes the level timer; pressing it again resumes at the speed held
		// before, timeScale 2.
		Run("press Slower", "press Pause");
		Assert.Contains("[Pause gamespeed1]   [Slower]   [Faster]   0x", Run("show"));
		float left = Level.instance.GetTime();
		Run("frames 30");
		Assert.Equal(left, Level.instance.GetTime());
		Run("press Pause");
		Assert.Equal(2f, Time.timeScale);
		Run("press Slower", "press Slower", "press Slower");
		Assert.Contains("0.5x", Run("show"));
	}

	[Fact]
	public void StagesEndInEditModeWithTheBudgetRaisedUntilTheWin() {
		Map(100, 1, 5, "#######", "E..$..X", "#######");
		Run("click 1 1", "press Guard", "press Rotate", "press Rotate", "rclick 2 1", "press Start");
		Guard guard = At(1, 1).guard;
		// The guard, turned 180 degrees and given a node at (2, 1), is back at its post (1, 1)
		// when the night ends in edit mode.
		Assert.True(Until(() => LevelUIManager.instance.EditMode, 90));
		Assert.Equal((1, 1), (guard.x, guard.y));
		string second = Run("show");
		Assert.Contains("Budget / 10", second);
		Assert.Contains("Well done! Your budget has been increased", second);
		Run("press Start");
		// Each night that ends in edit mode raises Stage. After Stage 2 shows the final-stage tip,
		// the next Start is the last night and ends in the win.
		Assert.True(Until(() => LevelUIManager.instance.EditMode && Level.instance.Stage == 2, 90));
		Assert.Contains("Final stage!", Run("show"));
		Run("press Start");
		Assert.True(Until(() => Level.instance.Won, 90));
		Assert.Contains("You kept the building safe every night. You win!\n[Restart]", Run("show"));
		Run("press Restart", "frames 1");
		Assert.Equal("MainMenu", Engine.SceneName);
	}
}
