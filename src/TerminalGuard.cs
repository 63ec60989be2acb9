/*
 * The terminal's own guard. It sits on the chair tile below the terminal (its origin) with no
 * route. When the terminal sends it after an intruder, it walks from where it stands to the tile
 * the intruder was on and back to the chair, catching intruders on the way as any guard does
 * (Guard's Look each frame), then sits again. A reset puts it back on the chair with no route.
 */
using UnityEngine;
using System.Collections.Generic;

public class TerminalGuard : Guard {
	private bool chasing;
	private bool headingHome;
	/// <summary>
	/// The chase's last patrol node, the walk back to the chair; the chase ends once the patrol
	/// has moved past it.
	/// </summary>
	private PatrolNode homeNode;

	/// <summary>
	/// Sends the guard to the intruder's tile and back to the chair. Ignored while already chasing,
	/// while the level is paused, or when the tile can't be reached.
	/// </summary>
	public void Chase(Intruder intruder) {
		if (chasing || Level.instance.Paused) {
			return;
		}
		Level level = Level.instance;
		Tile here = level.SafeGetTile(x, y);
		Tile target = level.SafeGetTile(intruder.x, intruder.y);
		Tile chair = Origin;
		if (target == here) {
			return;
		}
		List<Tile> there = ExtendPath(here, target);
		List<Tile> back = ExtendPath(target, chair);
		if (there == null || back == null) {
			return;
		}

		// The route is: where it stands, the intruder's tile, the chair.
		patrolNodes.Clear();
		patrolNodes.Add(new PatrolNode(here, PatrolNode.Type.WALK));
		patrolNodes.Add(new PatrolNode(target, PatrolNode.Type.WALK));
		homeNode = new PatrolNode(chair, PatrolNode.Type.WALK);
		patrolNodes.Add(homeNode);

		path.Clear();
		path.AddRange(there);
		path.AddRange(back);

		// Both lists changed, so the old iterators are dropped.
		patrol_iterator = null;
		path_iterator = null;
		chasing = true;
		headingHome = false;
	}

	protected override void Move() {
		base.Move();
		if (!chasing || patrol_iterator == null) {
			return;
		}
		// Guard.Move advances the patrol when a walk node is reached: onto homeNode at the
		// intruder's tile, and past it (back to the first node) on reaching the chair.
		if (patrol_iterator.Current == homeNode) {
			headingHome = true;
		} else if (headingHome) {
			Sit();
		}
	}

	public override void Reset() {
		base.Reset();
		Sit();
	}

	// Stay on the current tile (the chair) with no route.
	private void Sit() {
		chasing = false;
		headingHome = false;
		homeNode = null;
		ClearPatrol();
	}
}
