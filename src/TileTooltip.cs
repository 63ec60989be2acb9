/*
 * Tooltip for the tile under the mouse, shown in the Text on the same GameObject. A valuable shows
 * its description and worth, a door the seconds of lock picking left; for anything else, or no
 * tile at all, the text is hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

public class TileTooltip : MonoBehaviour {
	private Text label;

	void Awake() {
		label = GetComponent<Text>();
	}

	public void SetTile(Tile t) {
		string tip = null;
		if (t != null) {
			if (t.valuable != null) {
				Valuable v = t.valuable;
				tip = "Worth: " + v.worth;
				if (!string.IsNullOrEmpty(v.description)) {
					tip = v.description + "\n" + tip;
				}
			} else if (t.isDoor) {
				tip = "Lock: " + t.Cost.ToString("0.#", CultureInfo.InvariantCulture) + "s";
			}
		}

		if (tip == null) {
			label.enabled = false;
		} else {
			label.text = tip;
			label.enabled = true;
		}
	}
}
