/*
 * A grid level editor. Start creates a width-by-height grid of Tile objects. It then either loads
 * the saved JSON level and replays each wall, door, entrance, exit and valuable through the Place
 * methods, or builds a new root with default settings. Update moves a selected cell with the arrow
 * keys, centres the camera on it and places or removes items on key presses. Each change updates
 * both the scene objects and the matching array in root, so Save writes what the editor shows.
 * ButtonPressed saves, hands root to Level.levelData and loads the play scene.
 */
using UnityEngine;
using System.IO;

using SimpleJSON;

public class Builder : MonoBehaviour { 
	public static Builder instance;

	[SerializeField]
	private Sprite entranceSprite;

	[SerializeField]
	private Sprite exitSprite;

	[SerializeField]
	private Sprite valuableSprite;

	[SerializeField]
	private Tile tilePrefab;

	/// <summary>
	/// Indexed [x, y], like the three sprite grids below, where a null entry means that cell has
	/// nothing of that kind.
	/// </summary>
	private Tile[,] tiles;
	private SpriteRenderer[,] entrances;
	private SpriteRenderer[,] exits;
	private SpriteRenderer[,] valuables;

	/// <summary>
	/// Selected cell; Update clamps it to 0..width-1 and 0..height-1.
	/// </summary>
	private int sx;
	private int sy;

	[SerializeField]
	private int width = 20;

	[SerializeField]
	private int height = 15;

	[SerializeField]
	private string saveName = "newlevel";

	/// <summary>
	/// In-memory level document that every place and remove call edits.
	/// </summary>
	private JSONClass root;

	public void ButtonPressed() {
		// Start clears levelData, so only the first press saves and switches scenes.
		if (Level.levelData == null) {
			Save ();
			Level.levelData = root;
			Application.LoadLevel ("level1");
		}
	}

	void Awake() {
		instance = this;
	}

	// Use this for initialization
	void Start () {
		// Cleared so ButtonPressed is armed again each time the editor starts.
		Level.levelData = null;

		tiles = new Tile[width, height];
		for (int i = 0; i < width; i++) {
			for (int j = 0; j < height; j++) {
				Tile newTile = (Tile)Instantiate (tilePrefab);
				newTile.transform.parent = transform;
				newTile.transform.localPosition = new Vector3 (i * Tile.size, j * Tile.size, 0);
				
				newTile.name = "Tile (" + i + ", " + j + ")";
				tiles [i, j] = newTile;
			}
		}

		entrances = new SpriteRenderer[width, height];
		exits = new SpriteRenderer[width, height];
		valuables = new SpriteRenderer[width, height];

		if (File.Exists ("Assets/Resources/Levels/" + saveName + ".json")) {
			JSONNode root = JSONNode.Parse (File.ReadAllText ("Assets/Resources/Levels/" + saveName + ".json"));

			// Place calls get init false, or the loaded door node, so they only build scene
			// objects and add no duplicate entries to arrays root already holds.
			foreach (JSONNode wall in root["walls"].AsArray) {
				int x = wall ["x"].AsInt;
				int y = wall ["y"].AsInt;

				PlaceWall (x, y, false);
			}

			foreach (JSONNode door in root["doors"].AsArray) {
				int x = door ["x"].AsInt;
				int y = door ["y"].AsInt;

				// The loaded node is passed on so the tile keeps the saved door data, including
				// its cost, instead of a fresh default.
				PlaceDoor (x, y, door);
			}

			foreach (JSONNode entrance in root["entrances"].AsArray) {
				PlaceEntrance (entrance ["x"].AsInt, entrance ["y"].AsInt, false);
			}

			foreach (JSONNode exit in root["exits"].AsArray) {
				PlaceExit (exit ["x"].AsInt, exit ["y"].AsInt, false);
			}

			foreach (JSONNode valuable in root["valuables"].AsArray) {
				PlaceValuable (valuable ["x"].AsInt, valuable ["y"].AsInt, false);
			}

			// Assumes the file's top level is a JSON object.
			this.root = (JSONClass)root;
		} else {
			// Here root is the field, since the local root from the loading branch is out of
			// scope. A new level gets budget 250, one 60-second stage and empty item arrays.
			root = new JSONClass ();
			root.Add ("width", new JSONData (width));
			root.Add ("height", new JSONData (height));
			root.Add ("name", new JSONData (saveName));
			root.Add ("budget", new JSONData (250));

			JSONClass stage = new JSONClass ();
			stage.Add ("time", new JSONData (60));
			stage.Add ("vents", new JSONData (false));
			stage.Add ("spawn_timer", new JSONData (3));

			root.Add ("stages", new JSONArray ());
			root ["stages"].Add (stage);

			root.Add ("walls", new JSONArray ());
			root.Add ("doors", new JSONArray ());
			root.Add ("valuables", new JSONArray ());
			root.Add ("entrances", new JSONArray ());
			root.Add ("exits", new JSONArray ());
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Holding Shift moves five cells per press; with width 20 and sx 17, right clamps to 19.
		int speed = 1;
		if (Input.GetKey (KeyCode.LeftShift)) {
			speed = 5;
		}
		// Deselect
		tiles [sx, sy].floor.color = Color.white;

		// Move selection
		if (Input.GetKeyDown ("up")) {
			sy = Mathf.Min(sy + speed, height - 1);
		}
		if (Input.GetKeyDown ("down")) {
			sy = Mathf.Max(sy - speed, 0);
		}
		if (Input.GetKeyDown ("left")) {
			sx = Mathf.Max(sx - speed, 0);
		}
		if (Input.GetKeyDown ("right")) {
			sx = Mathf.Min(sx + speed, width - 1);
		}

		// Camera sits on the selected tile at z -10, in front of tiles at z 0 and item sprites at
		// z -2.
		Vector3 t = tiles[sx, sy].transform.localPosition;
		t.z = -10f;
		Camera.main.transform.localPosition = t;

		// Select
		tiles [sx, sy].floor.color = Color.red;

		// Uses GetKey, so erasing repeats every frame while held; each branch checks first that
		// something is present.
		if (Input.GetKey(KeyCode.Backspace)) {
			if (valuables [sx, sy] != null) {
				Destroy (valuables [sx, sy].gameObject);
				valuables [sx, sy] = null;
				this.RemoveFromPosition ("valuables", sx, sy);
			}
			if (entrances [sx, sy] != null) {
				Destroy (entrances [sx, sy].gameObject);
				entrances [sx, sy] = null;
				this.RemoveFromPosition ("entrances", sx, sy);
			}
			if (exits [sx, sy] != null) {
				Destroy (exits [sx, sy].gameObject);
				exits [sx, sy] = null;
				this.RemoveFromPosition ("exits", sx, sy);
			}
			if (tiles[sx, sy].isDoor) {
				tiles [sx, sy].setDoor (null);
				this.RemoveFromPosition ("doors", sx, sy);
			}
			// An impassable tile is treated as a wall here.
			if (!tiles[sx, sy].passable) {
				tiles [sx, sy].setWall (false);
				this.RemoveFromPosition ("walls", sx, sy);
			}
		}

		// Held to paint walls while moving; PlaceWall skips tiles that are already impassable, so
		// no duplicate JSON entry is added.
		if (Input.GetKey ("w")) {
			PlaceWall (sx, sy);
		}

		if (Input.GetKey ("d")) {
			PlaceDoor (sx, sy);
		}

		// GetKeyDown plus the null check keeps a cell to at most one entrance.
		if (Input.GetKeyDown ("e")) {
			if (entrances [sx, sy] == null) {
				PlaceEntrance (sx, sy);
			}
		}

		if (Input.GetKeyDown ("x")) {
			if (exits [sx, sy] == null) {
				PlaceExit (sx, sy);
			}
		}

		if (Input.GetKeyDown ("v")) {
			if (valuables [sx, sy] == null) {
				PlaceValuable (sx, sy);
			}
		}

		if (Input.GetKeyDown ("s")) {
			Save ();
		}
	}

	/// <summary>
	/// Scans the whole array and keeps the last entry matching (x, y), so one call removes only one
	/// entry.
	/// </summary>
	private void RemoveFromPosition(string listName, int x, int y) {
		JSONNode item = null;
		foreach (JSONNode node in root[listName].AsArray) {
			if (node ["x"].AsInt == x && node ["y"].AsInt == y) {
				item = node;
			}
		}
		root [listName].Remove (item);
	}

	/// <summary>
	/// Sprite goes at z -2 to draw over the tile. New entries get worth 10 and an empty
	/// description.
	/// </summary>
	private void PlaceValuable(int x, int y, bool init = true) {
		GameObject valuable = new GameObject ("Valuable");
		valuable.transform.parent = transform;
		Vector3 s = tiles [x, y].transform.localPosition;
		s.z = -2;
		valuable.transform.localPosition = s;

		SpriteRenderer sprite = valuable.AddComponent<SpriteRenderer> ();
		sprite.sprite = valuableSprite;
		valuables [x, y] = sprite;

		if (init) {
			JSONClass data = new JSONClass();
			data.Add("description", new JSONData(string.Empty));
			data.Add("worth", new JSONData(10));
			data.Add ("x", new JSONData(x));
			data.Add ("y", new JSONData(y));
			root ["valuables"].Add (data);
		}
	}

	/// <summary>
	/// Acts only on passable tiles, so repeated calls on one cell add a single entry.
	/// </summary>
	private void PlaceWall(int x, int y, bool init = true) {
		if (tiles [x, y].passable) {
			tiles[x, y].setWall(true);
			if (init) {
				JSONClass data = new JSONClass ();

				data.Add ("x", new JSONData (x));
				data.Add ("y", new JSONData (y));

				root ["walls"].Add (data);
			}
		}
	}

	/// <summary>
	/// A null init means editor placement: a new entry with cost 5 is added to root and shared with
	/// the tile. Otherwise the tile reuses the loaded node.
	/// </summary>
	private void PlaceDoor(int x, int y, JSONNode init = null) {
		if (tiles [x, y].passable && !tiles [x, y].isDoor) {
			if (init == null) {
				JSONClass data = new JSONClass ();

				data.Add ("x", new JSONData (x));
				data.Add ("y", new JSONData (y));
			
				data.Add ("cost", new JSONData (5));

				root ["doors"].Add (data);
				tiles [x, y].setDoor (data);
			} else {
				tiles[x, y].setDoor(init);
			}
		}
	}

	/// <summary>
	/// New entrances are saved with an empty type.
	/// </summary>
	private void PlaceEntrance(int x, int y, bool init = true) {
		GameObject entrance = new GameObject ("Entrance");
		entrance.transform.parent = transform;
		Vector3 s = tiles [x, y].transform.localPosition;
		s.z = -2;
		entrance.transform.localPosition = s;
		
		SpriteRenderer sprite = entrance.AddComponent<SpriteRenderer> ();
		sprite.sprite = entranceSprite;
		entrances [x, y] = sprite;

		if (init) {
			JSONClass data = new JSONClass ();
			data.Add ("type", new JSONData (string.Empty));

			data.Add ("x", new JSONData (x));
			data.Add ("y", new JSONData (y));

			root ["entrances"].Add (data);
		}
	}

	private void PlaceExit(int x, int y, bool init = true) {
		GameObject exit = new GameObject ("Exit");
		exit.transform.parent = transform;

		Vector3 s = tiles [x, y].transform.localPosition;
		s.z = -2;
		exit.transform.localPosition = s;
		
		SpriteRenderer sprite = exit.AddComponent<SpriteRenderer> ();
		sprite.sprite = exitSprite;
		exits [x, y] = sprite;

		if (init) {
			JSONClass data = new JSONClass ();
			data.Add ("x", new JSONData (x));
			data.Add ("y", new JSONData (y));
			
			root ["exits"].Add (data);
		}
	}

	/// <summary>
	/// Writes the formatted root over the level file and logs the text.
	/// </summary>
	void Save() {
		string text = JsonHelper.FormatJson (root.ToString ());
		File.WriteAllText ("Assets/Resources/Levels/" + saveName + ".json", text);

		Debug.Log (text);
	}
}
