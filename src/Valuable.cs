/*
 * Something worth stealing, placed on a tile by the Level. origin is the tile it belongs on, worth
 * is added to the budget for each stage it survives, and description is shown in the tooltip. x
 * and y come from its world position, so they follow an intruder carrying it.
 */
using UnityEngine;

public class Valuable : MonoBehaviour {
	public Tile origin;
	public int worth;
	public string description;

	public int x {
		get {
			return Mathf.RoundToInt(transform.position.x / Tile.size);
		}
	}

	public int y {
		get {
			return Mathf.RoundToInt(transform.position.y / Tile.size);
		}
	}
}
