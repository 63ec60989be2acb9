/*
 * One grid cell of a level. It knows its column and row from its local position, whether it is a
 * wall or a door, and what stands on it (a guard, a structure or a valuable). The wall sprite, an
 * "Opaque" child with a box collider, is shown only for walls and doors. A door starts locked;
 * Pick wears the lock down until it opens, and locking it again restores the full picking time.
 * Down and Adjacent ask Level.instance, so the Builder, which has no Level, never calls them.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class Tile : MonoBehaviour {
	public const float size = 0.64f;

	/// <summary>
	/// Colour of a door's wall sprite; its alpha is 1 while locked and 0.5 while open.
	/// </summary>
	private static readonly Color doorColour = new Color(0.6f, 0.4f, 0.2f);

	/// <summary>
	/// Half the side of the collider's central core, which every wall or door keeps even with no
	/// wall beside it.
	/// </summary>
	private const float coreHalf = 0.16f;

	public SpriteRenderer floor;
	public SpriteRenderer wall;
	public SpriteRenderer feature;

	public bool passable = true;
	public bool isDoor;

	public Guard guard;
	public Structure structure;
	public Valuable valuable;

	// Door lock: the full picking time from the door's JSON "cost", and the seconds still left.
	private float lockTime;
	private float pickLeft;
	private bool locked;

	public int x {
		get {
			return Mathf.RoundToInt(transform.localPosition.x / size);
		}
	}

	public int y {
		get {
			return Mathf.RoundToInt(transform.localPosition.y / size);
		}
	}

	/// <summary>
	/// Free to place something on: walkable, not a door, and holding no guard, structure or
	/// valuable.
	/// </summary>
	public bool Open {
		get {
			return passable && !isDoor && guard == null && structure == null && valuable == null;
		}
	}

	/// <summary>
	/// The structure on this tile, else its guard. Setting it stores the value as whichever of the
	/// two its type is; a null value changes nothing.
	/// </summary>
	public Defence Defence {
		get {
			if (structure != null) {
				return structure;
			}
			return guard;
		}
		set {
			if (value is Structure) {
				structure = (Structure)value;
			} else if (value is Guard) {
				guard = (Guard)value;
			}
		}
	}

	/// <summary>
	/// Always true off a door. A door is unlocked once its lock has been picked; setting true opens
	/// it at once, setting false locks it again with the full picking time.
	/// </summary>
	public bool Unlocked {
		get {
			return !isDoor || !locked;
		}
		set {
			if (!isDoor) {
				return;
			}
			locked = !value;
			pickLeft = locked ? lockTime : 0f;
			UpdateWallSprite();
		}
	}

	/// <summary>
	/// Seconds of lock picking left; 0 off a door or on an open one.
	/// </summary>
	public float Cost {
		get {
			if (isDoor && locked) {
				return pickLeft;
			}
			return 0f;
		}
	}

	/// <summary>
	/// The tile below, or null on the bottom row.
	/// </summary>
	public Tile Down {
		get {
			return Level.instance.SafeGetTile(x, y - 1);
		}
	}

	/// <summary>
	/// The up to four tiles beside this one on the grid: left, right, down, up.
	/// </summary>
	public List<Tile> Adjacent {
		get {
			List<Tile> result = new List<Tile>();
			Level level = Level.instance;
			Tile[] beside = { level.SafeGetTile(x - 1, y), level.SafeGetTile(x + 1, y), level.SafeGetTile(x, y - 1), level.SafeGetTile(x, y + 1) };
			foreach (Tile t in beside) {
				if (t != null) {
					result.Add(t);
				}
			}
			return result;
		}
	}

	/// <summary>
	/// Grid distance between two tiles, |dx| + |dy|.
	/// </summary>
	public static int operator -(Tile a, Tile b) {
		return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y);
	}

	public void setWall(bool w) {
		passable = !w;
		UpdateWallSprite();
	}

	/// <summary>
	/// Makes this tile a locked door whose lock takes node["cost"] seconds to pick, or with null
	/// takes the door away again.
	/// </summary>
	public void setDoor(JSONNode node) {
		if (node == null) {
			isDoor = false;
			locked = false;
			lockTime = 0f;
			pickLeft = 0f;
		} else {
			isDoor = true;
			passable = true;
			lockTime = node["cost"].AsFloat;
			pickLeft = lockTime;
			locked = true;
		}
		UpdateWallSprite();
	}

	/// <summary>
	/// Wears a locked door's lock down by dt seconds; it opens when none are left.
	/// </summary>
	public void Pick(float dt) {
		if (!isDoor || !locked) {
			return;
		}
		pickLeft -= dt;
		if (pickLeft <= 0f) {
			pickLeft = 0f;
			locked = false;
			UpdateWallSprite();
		}
	}

	/// <summary>
	/// Shapes the wall collider, in the tile's local space with its bottom-left corner at (0, 0),
	/// as the smallest box holding a central core and reaching each side that has a wall or door
	/// beside it.
	/// </summary>
	public void SetCollider(bool left, bool right, bool up, bool down) {
		BoxCollider2D box = wall.GetComponent<BoxCollider2D>();
		float centre = size / 2f;
		float minX = left ? 0f : centre - coreHalf;
		float maxX = right ? size : centre + coreHalf;
		float minY = down ? 0f : centre - coreHalf;
		float maxY = up ? size : centre + coreHalf;

		box.size = new Vector2(maxX - minX, maxY - minY);
		box.offset = new Vector2((minX + maxX) / 2f, (minY + maxY) / 2f);
	}

	// A wall shows white; a door shows its tint, half transparent while unlocked. Plain floor hides
	// the wall sprite and its collider.
	private void UpdateWallSprite() {
		wall.gameObject.SetActive(!passable || isDoor);
		if (!passable) {
			wall.color = Color.white;
		} else if (isDoor) {
			Color c = doorColour;
			c.a = locked ? 1f : 0.5f;
			wall.color = c;
		}
	}
}
