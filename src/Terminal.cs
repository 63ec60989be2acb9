/*
 * Monitoring terminal. It takes two tiles: its own, and the chair tile below it where its guard
 * sits. Init seats the guard: the chair tile holds the guard and becomes the guard's origin, so
 * removing the terminal removes the guard with it. Cameras that see an intruder call Alert, which
 * sends the guard after it.
 */
using UnityEngine;

public class Terminal : Structure {
	public TerminalGuard guard;

	private Tile chairTile;

	/// <summary>
	/// The tile below the terminal, where its guard sits.
	/// </summary>
	public Tile ChairTile {
		get {
			return chairTile;
		}
		set {
			chairTile = value;
		}
	}

	/// <summary>
	/// Moving the terminal moves its chair with it, to the tile below the new origin.
	/// </summary>
	public override Tile Origin {
		get {
			return base.Origin;
		}
		set {
			base.Origin = value;
			if (value != null) {
				chairTile = value.Down;
			}
		}
	}

	public override void Init() {
		ChairTile.guard = guard;
		guard.Origin = ChairTile;
	}

	/// <summary>
	/// A camera has seen this intruder: the guard gives chase, unless it is chasing already.
	/// </summary>
	public void Alert(Intruder intruder) {
		guard.Chase(intruder);
	}
}
