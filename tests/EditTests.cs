/*
 * Checks edit mode through host commands: selecting tiles, the panel and buttons the HUD shows,
 * and placing guards, terminals and cameras against the budget. It also covers removing, rotating
 * and dragging defences, building patrol routes, and the tip and tooltip texts. Each test picks a
 * level and runs clicks, presses and drags. It then asserts on tile contents read through At, on
 * the level's budget and defence lists, and on the printed screen.
 */
using UnityEngine;
using Xunit;

public class EditTests : Play {
	[Fact]
	public void ClicksSelectAndDeselectAndTheHudShowsTheFittingPanel() {
		Choose("Small Office");
		string open = Run("click 3 3", "show");
		Assert.Contains("Selected tile: (3, 3)", open);
		Assert.Contains("[Guard]   [Terminal]   [Camera] (disabled)", open);

		string guard = Run("press Guard", "show");
		Assert.True(Active("GuardEditPanel") && !Active("OpenEditPanel"));
		Assert.Contains("[Remove]   [Rotate]   [Route]   [Clear Route]   [Walk Mode]", guard);
		// (3, 4) sits above the new guard, and a terminal needs an open tile below it, so the
		// Terminal button is disabled there.
		Assert.Contains("[Terminal] (disabled)", Run("click 3 4", "show"));

		Run("click 5 6", "press Terminal", "click 9 2", "press Camera");
		Assert.True(Active("CameraEditPanel") && !Active("TerminalEditPanel"));
		// Clicking the terminal's tile again switches the panel from the camera back to the
		// terminal.
		Run("click 5 6");
		Assert.True(Active("TerminalEditPanel") && !Active("CameraEditPanel"));
		Assert.Contains("[Guard]   [Terminal] (disabled)   [Camera]\n", Run("click 2 2", "show"));

		// A second click on the already selected tile deselects it and hides the edit panel.
		string none = Run("click 2 2", "show");
		Assert.DoesNotContain("Selected tile", none);
		Assert.False(Active("EditPanel"));
	}

	[Fact]
	public void PlacingTakesTheCostAndTooLittleBudgetIsRefused() {
		Choose("Small Office");
		Run("click 3 3", "press Guard");
		Assert.IsType<Guard>(At(3, 3).guard);
		Run("click 5 6", "press Terminal", "click 9 2", "press Camera");
		Assert.IsType<TerminalGuard>(At(5, 5).guard);
		// Placing a terminal at (5, 6) also puts a TerminalGuard on the tile below, and the camera
		// placed next is linked to that terminal.
		Assert.Same(At(5, 6).structure, ((SecurityCamera)At(9, 2).structure).Terminal);
		string shown = Run("show");
		Assert.Contains("  6 .....T.D.....#\n  5 #....g.###D###\n", shown);
		// Starting from 400, a guard (100), a terminal (150) and a camera (50) leave 100.
		Assert.Contains("Budget / 100", shown);

		// The guard at (9, 3) spends the last 100, so the second guard at (10, 3) is refused and
		// the budget stays at 0.
		Run("click 9 3", "press Guard", "click 10 3", "press Guard", "frames 1");
		Assert.Null(At(10, 3).guard);
		Assert.Contains("GUI: You can't afford that right now", Run("show"));
		Assert.Equal(0, Level.instance.Budget);
	}

	[Fact]
	public void RemoveGivesTheCostBackAndRotateTurnsAQuarter() {
		Choose("Small Office");
		Run("click 3 3", "press Guard", "press Rotate");
		// Each Rotate press adds 90 degrees: one press gives 90 and two give 180.
		Assert.Equal(90f, At(3, 3).guard.Direction);
		Run("click 5 6", "press Terminal", "press Rotate", "press Rotate");
		Assert.Equal(180f, At(5, 6).structure.Direction);

		// Removing the terminal also removes its guard and refunds 150, so the 150 left after both
		// placements becomes 300. Removing the guard then brings the budget back to the full 400.
		Run("press Remove");
		Assert.Null(At(5, 6).structure);
		Assert.Null(At(5, 5).guard);
		Assert.Equal(300, Level.instance.Budget);
		Run("press Terminal", "click 5 5", "press Remove");
		Assert.True(At(5, 6).Open && At(5, 5).Open);
		Run("click 3 3", "press Remove");
		Assert.Empty(Level.instance.GetListOfDefence());
		Assert.Equal(400, Level.instance.Budget);
	}

	[Fact]
	public void DraggingMovesADefenceOnlyOntoAnOpenTile() {
		Choose("Small Office");
		Run("drag 18 4 12 4", "click 3 3", "press Guard", "drag 3 3 4 4");
		Assert.Null(At(3, 3).guard);
		Assert.Same(At(4, 4).guard, Level.instance.GetListOfDefence<Guard>()[0]);

		// (7, 4) is not an open tile, so the drag is refused with a message and the guard stays at
		// (4, 4).
		Run("drag 4 4 7 4", "frames 1");
		Assert.Contains("You can't place that there", Run("show"));
		Assert.NotNull(At(4, 4).guard);

		// (2, 1) has no open tile below it, so the terminal stays put. Dragged to (2, 3), it moves
		// with its guard to (2, 2) and frees both old tiles.
		Run("click 5 6", "press Terminal", "drag 5 6 2 1", "frames 1");
		Assert.Contains("Terminals Must have an open space below them", Run("show"));
		Assert.NotNull(At(5, 6).structure);
		Run("drag 5 6 2 3");
		Assert.IsType<Terminal>(At(2, 3).structure);
		Assert.IsType<TerminalGuard>(At(2, 2).guard);
		Assert.True(At(5, 6).Open && At(5, 5).Open);
		// Dragging from the terminal guard's tile at (2, 2) moves the terminal and its guard back
		// to (5, 6).
		Run("click 2 2", "drag 2 2 5 6");
		Assert.IsType<Terminal>(At(5, 6).structure);
		Assert.True(At(2, 3).Open && At(2, 2).Open);
	}

	[Fact]
	public void AGuardGetsAPatrolRouteOfWalkAndLookNodes() {
		Choose("Small Office");
		// A right-click adds a walk node: the grid shows it as o and the path towards it as arrows
		// in row 5.
		Run("click 3 3", "press Guard", "rclick 3 6");
		Guard guard = At(3, 3).guard;
		Assert.Contains(At(3, 6), guard.WalkNodes);
		string walk = Run("show");
		Assert.Contains("  6 ...o...D", walk);
		Assert.Matches(@"  5 #\.\.[v^]\.\.\.#", walk);

		// After Walk Toggle, right-clicks add look nodes instead, which show as * once frames have
		// run.
		Run("press Walk Toggle", "rclick 5 8");
		Assert.Contains("Look Mode", Run("show"));
		Assert.Contains(At(5, 8), guard.LookNodes);
		Assert.Contains("  8 #$...*.#", Run("frames 20", "show"));
		Assert.Contains("&", Run("frames 20", "show"));

		Run("press Clear Route");
		Assert.Empty(guard.Path);
		Assert.Contains("  6 .......D", Run("show"));

		// With Route pressed, a left click adds a walk node instead of selecting a tile, so the
		// selection stays on the guard's tile.
		Run("press Walk Toggle", "press Route", "click 1 3");
		Assert.Contains(At(1, 3), guard.WalkNodes);
		Assert.Equal(At(3, 3), LevelUIManager.instance.selectedTile);

		// No route reaches (5, 1): the guard takes that node where it stands and goes on.
		Map(100, 9, 9, "#######", "E..$#.#", "###X###");
		Run("click 1 1", "press Guard", "rclick 5 1", "rclick 2 1", "press Start");
		guard = At(1, 1).guard;
		Assert.Contains(At(5, 1), guard.WalkNodes);
		Assert.Equal(new[] { At(1, 1), At(2, 1), At(2, 1), At(1, 1) }, guard.Path);
		Assert.True(Until(() => guard.x == 2, 90));
	}

	[Fact]
	public void TipsStartAndTooltipsFollowTheState() {
		Choose("Small Office");
		string start = Run("show");
		Assert.DoesNotContain("[Start]", start);
		Assert.Contains("Click on an open tile to select it, then place a guard.", start);
		string tips = Run("click 3 3", "show");
		// The three tooltip costs are for the guard, the terminal guard and the camera: 100, 150
		// and 50.
		Assert.Contains("Cost: 100</color> / <color=#00FA68>Speed: 2.5, Capture Time: 1", tips);
		Assert.Contains("Cost: 150</color> / <color=#00FA68>Speed: 2.5, Capture Time: 1", tips);
		Assert.Contains("Cost: 50</color>", tips);

		string placed = Run("press Guard", "show");
		// Start appears only once a defence is placed, and the tip moves on to routes and then to
		// starting.
		Assert.Contains("[Start]", placed);
		Assert.Contains("Try right-clicking on open tiles", placed);
		Assert.Contains("Press start on the top left", Run("rclick 3 6", "show"));

		// Hovering shows a tile's tooltip: a valuable's name and worth, or a lock time at (7, 3);
		// (3, 5) has no lock.
		Assert.Contains("Prototype laptop / Worth: 45", Run("hover 11 2", "show"));
		Assert.Contains("Lock: 4s", Run("hover 7 3", "show"));
		Assert.DoesNotContain("Lock:", Run("hover 3 5", "show"));
	}
}
