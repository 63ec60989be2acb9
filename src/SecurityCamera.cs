/*
 * A fixed camera wired to the level's terminal. Direction turns it like a guard: its sight sprite
 * (or, lacking one, its main sprite) is rotated to face it. During the night, each frame, any
 * intruder in its trigger range that it can see within its view cone is reported to the terminal,
 * which sends its guard.
 */
using UnityEngine;

public class SecurityCamera : Structure {
	public SpriteRenderer sightSprite;

	private Terminal terminal;

	public Terminal Terminal {
		get {
			return terminal;
		}
		set {
			terminal = value;
		}
	}

	public override float Direction {
		get {
			return base.Direction;
		}
		set {
			base.Direction = value;
			Vector3 r = Vector3.zero;
			r.z = direction;
			// As a guard turns its sight sprite; a camera without one turns its main sprite.
			if (sightSprite != null) {
				sightSprite.transform.localEulerAngles = r;
			} else if (mainSprite != null) {
				mainSprite.transform.localEulerAngles = r;
			}
		}
	}

	// Shows the facing it starts with.
	public override void Init() {
		Direction = direction;
	}

	void Update() {
		if (Level.instance.Paused || Terminal == null) {
			return;
		}
		// Captured intruders, and ones gone back to the pool, are no longer watched.
		inRange.RemoveAll(i => !i.IsActive());
		foreach (Intruder intruder in inRange) {
			if (CanSeeLocation(intruder)) {
				Terminal.Alert(intruder);
				break;
			}
		}
	}
}
