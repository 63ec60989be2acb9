/*
 * Base class for placed defences. Intruders that enter or leave its trigger collider are kept in
 * inRange. Direction holds the facing in degrees, kept within -180..180. Every CanSeeLocation
 * overload turns an intruder, tile or point into a tile-centre position and calls the two-vector
 * form. That form tests the target against the view cone, then casts a ray for blocking Opaque
 * colliders.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class Defence : MonoBehaviour {
	protected Tile origin;
	protected float direction;
	public SpriteRenderer mainSprite;
	protected List<Intruder> inRange;
	/// <summary>
	/// Full cone width in degrees, so 46 degrees on each side of Direction.
	/// </summary>
	protected float rangeAngle = 92f;

	public int cost = 100;

	protected Defence() {
	}

	// Should be constant once, started
	public int x {
		get {
			// Tile column from local position, rounded to the nearest tile.
			return Mathf.RoundToInt(transform.localPosition.x / Tile.size);
		}
	}

	// Should be constant once started
	public int y {
		get {
			return Mathf.RoundToInt(transform.localPosition.y / Tile.size);
		}
	}

	public virtual Tile Origin {
		get {
			return origin;
		}
		set {
			origin = value;
		}
	}

	public virtual float Direction {
		get {
			return direction;
		}
		set {
			direction = value;
			// Wraps by whole turns, e.g. 450 becomes 90 and -190 becomes 170.
			while (direction > 180) {
				direction -= 360;
			}
			while (direction < -180) {
				direction += 360;
			}
		}
	}

	/// <summary>
	/// Moves back onto the Origin tile but keeps its own z; Origin must be set first.
	/// </summary>
	public virtual void Reset() {
		Vector3 localpos = Origin.transform.localPosition;
		localpos.z = transform.localPosition.z;

		transform.localPosition = localpos;
	}

	public virtual void Begin() {}

	// Awake only event
	protected virtual void Awake() {
		inRange = new List<Intruder> ();
	}

	void OnTriggerEnter2D (Collider2D other) {
		if (other.gameObject.tag == "Intruder") {
			Intruder intruder = other.GetComponent<Intruder>();
			// Captured intruders are not added on entry, while exit always tries removal.
			if (!intruder.IsCaptured())
				OnIntruderEnter(intruder);
		}
	}

	protected virtual void OnIntruderEnter(Intruder intruder) {
		inRange.Add(intruder);
	}

	void OnTriggerExit2D(Collider2D other) {
		if (other.gameObject.tag == "Intruder") {
			OnIntruderExit(other.GetComponent<Intruder>());
		}
	}
	
	protected virtual void OnIntruderExit(Intruder intruder) {
		inRange.Remove(intruder);
	}
	

	// Line of sight to the intruder
	public bool CanSeeLocation(Intruder intruder, bool ignoreAngle = false) {
		// Half a tile is added to reach the tile centre, as in the overloads below.
		return CanSeeLocation (
			new Vector2 (intruder.transform.position.x + (Tile.size / 2f), intruder.transform.position.y + (Tile.size / 2f)), ignoreAngle);
	}

	// Line of sight to a target tile
	public bool CanSeeLocation(Tile dest, Tile origin, bool ignoreAngle = false) {
		return CanSeeLocation (
			new Vector2 (dest.x * Tile.size + (Tile.size / 2f), dest.y * Tile.size + (Tile.size / 2f)),
			new Vector2 (origin.x * Tile.size + (Tile.size / 2f), origin.y * Tile.size + (Tile.size / 2f)), ignoreAngle);
	}

	// Line of sight to a target vector
	public bool CanSeeLocation(Vector2 dest, bool ignoreAngle = false) {
		return CanSeeLocation (dest,
			new Vector2 (transform.position.x + (Tile.size / 2f), transform.position.y + (Tile.size / 2f)), ignoreAngle);
	}

	// Line of sight to a target tile
	public bool CanSeeLocation(Tile dest, bool ignoreAngle = false) {
		return CanSeeLocation (
			new Vector2 (dest.x * Tile.size + (Tile.size / 2f), dest.y * Tile.size + (Tile.size / 2f)),
			new Vector2 (transform.position.x + (Tile.size / 2f), transform.position.y + (Tile.size / 2f)), ignoreAngle);
	}

	// Line of sight check from a tile to another
	public bool CanSeeLocation(Vector2 dest, Vector2 origin, bool ignoreAngle = false) {
		Vector2 direction = dest - origin;
		// Targets closer than 0.65 are always visible, whatever the angle or walls.
		if (direction.magnitude < 0.65f) {
			return true;
		}
		
		// When x is 0, atan2 is skipped and the angle is straight up or down.
		float theta = Mathf.Sign (direction.y) * 90;
		if (direction.x != 0) {
			theta = Mathf.Atan2 (direction.y, direction.x) / Mathf.PI * 180;
		}
		// Makes the angle relative to facing and wraps it once, e.g. 170 minus -170 is 340, which
		// becomes -20 and falls inside the 46-degree half cone.
		theta -= Direction;
		
		if (theta < -180) {
			theta += 360;
		}
		if (theta > 180) {
			theta -= 360;
		}

		if (ignoreAngle || Mathf.Abs(theta) < rangeAngle / 2f) {
			// Targets at 1.9839998 or farther are never visible, even with ignoreAngle.
			if (direction.magnitude < 1.9839998f) {
				RaycastHit2D[] hit = Physics2D.RaycastAll (origin, direction.normalized, direction.magnitude);
				Tile destinationTile = Level.instance.GetTile(Mathf.FloorToInt(dest.x / Tile.size), Mathf.FloorToInt(dest.y / Tile.size));
				foreach (RaycastHit2D r in hit) {
					GameObject go = r.collider.gameObject;
					if (go.tag == "Opaque") {
						// An opaque hit blocks sight unless it is the destination tile's own wall,
						// so a wall tile can see or be seen itself.
						if (go != destinationTile.wall.gameObject) {
							return false;
						}
					}
				}
				return true;
			}
		}
		return false;
	}
}
