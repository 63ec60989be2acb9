/*
 * Light and shadow over the level's tiles, kept on a child of the Level. Each frame the Level either
 * lights every tile (edit mode) or clears the light and lights the view cone of each guard and
 * camera, then UpdateLight shows the result by tinting each tile's floor: white when lit, dark grey
 * when not. A tile in a cone is lit only if no opaque wall lies between it and the defence; a wall
 * tile itself can be lit, as in Defence.CanSeeLocation.
 */
using UnityEngine;

public class ShadowMap : MonoBehaviour {
	private static readonly Color litColour = Color.white;
	private static readonly Color unlitColour = new Color(0.3f, 0.3f, 0.3f);

	private Level level;
	private bool[,] lit;

	public void Init(Level level) {
		this.level = level;
		lit = new bool[level.width, level.height];
	}

	public void LightAll() {
		SetAll(true);
	}

	public void ClearLight() {
		SetAll(false);
	}

	/// <summary>
	/// Lights the tiles whose centres lie within radius of the defence's tile centre and within
	/// half the cone of its direction, unless an opaque collider other than the tile's own wall
	/// lies in between. position is the defence's local position, the bottom-left corner of its
	/// tile; the defence's own tile is always lit.
	/// </summary>
	public void LightTiles(Vector3 position, float radius, float directionDegrees, float coneAngleRadians) {
		float half = Tile.size / 2f;
		Vector2 from = new Vector2(position.x + half, position.y + half);
		float halfCone = coneAngleRadians * 180f / Mathf.PI / 2f;

		lit[Mathf.RoundToInt(position.x / Tile.size), Mathf.RoundToInt(position.y / Tile.size)] = true;

		// Only the tiles in the square around the circle are looked at.
		int minX = Mathf.Max(0, Mathf.FloorToInt((from.x - radius) / Tile.size));
		int maxX = Mathf.Min(level.width - 1, Mathf.CeilToInt((from.x + radius) / Tile.size));
		int minY = Mathf.Max(0, Mathf.FloorToInt((from.y - radius) / Tile.size));
		int maxY = Mathf.Min(level.height - 1, Mathf.CeilToInt((from.y + radius) / Tile.size));

		for (int i = minX; i <= maxX; i++) {
			for (int j = minY; j <= maxY; j++) {
				if (lit[i, j]) {
					continue;
				}
				Vector2 to = new Vector2(i * Tile.size + half, j * Tile.size + half);
				Vector2 dir = to - from;
				float distance = dir.magnitude;
				if (distance > radius || distance <= 0f) {
					continue;
				}

				float theta = Mathf.Atan2(dir.y, dir.x) * 180f / Mathf.PI - directionDegrees;
				while (theta < -180f) {
					theta += 360f;
				}
				while (theta > 180f) {
					theta -= 360f;
				}
				if (Mathf.Abs(theta) > halfCone) {
					continue;
				}

				if (!Hidden(from, dir, distance, level.GetTile(i, j))) {
					lit[i, j] = true;
				}
			}
		}
	}

	public void UpdateLight() {
		for (int i = 0; i < level.width; i++) {
			for (int j = 0; j < level.height; j++) {
				level.GetTile(i, j).floor.color = lit[i, j] ? litColour : unlitColour;
			}
		}
	}

	// True when an opaque collider, other than the target tile's own wall, lies on the way.
	private bool Hidden(Vector2 from, Vector2 dir, float distance, Tile target) {
		RaycastHit2D[] hits = Physics2D.RaycastAll(from, dir.normalized, distance);
		foreach (RaycastHit2D hit in hits) {
			GameObject go = hit.collider.gameObject;
			if (go.tag == "Opaque" && go != target.wall.gameObject) {
				return true;
			}
		}
		return false;
	}

	private void SetAll(bool value) {
		for (int i = 0; i < lit.GetLength(0); i++) {
			for (int j = 0; j < lit.GetLength(1); j++) {
				lit[i, j] = value;
			}
		}
	}
}
