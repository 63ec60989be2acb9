/*
 * Turns mouse and keyboard input into level editing, camera movement and a crossfade between the
 * edit and game music. Each frame, Update converts the mouse position to a tile index and feeds
 * the tooltip. Releasing the left button ends a minimap drag, drops a dragged defence on a new
 * tile, adds a route node, or toggles the selection. Right click adds route nodes to the selected
 * guard in any mode. Assigning selectedTile moves the selector sprite, redraws the guard path
 * through PathingGrid and refreshes the HUD, so several methods assign it to itself just to force
 * that refresh.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LevelUIManager : MonoBehaviour
{
		/// <summary>
		/// Assigned in Awake, so other scripts can reach it only after this component has woken.
		/// </summary>
		public static LevelUIManager instance;
		[SerializeField] private Level level;
		[SerializeField] private HUD hud;
		[SerializeField] private PathingGrid pathingGrid;
		[SerializeField] private Camera mainCamera;
		[SerializeField] private SpriteRenderer tileSelector;
		[SerializeField] private AudioSource editBGMusic, gameBGMusic;
		[SerializeField] private TileTooltip tileTooltip;

		/// <summary>
		/// Starts true; BeginGame clears it only once the level reports it is no longer paused.
		/// </summary>
		private bool editMode = true;
		private bool routeMode;
		public bool EditMode {
				get {
						return editMode;
				}
				private set {
						editMode = value;
				}
		}

		public bool RouteMode {
				get {
						return routeMode;
				}
				private set {
						routeMode = value;
				}
		}

		/// <summary>
		/// Both setters keep these two as opposites, so exactly one route kind is active at a time;
		/// walking is the default.
		/// </summary>
		private bool setWalk = true;
		private bool setSight = false;

		public bool SetSight {
				get {
						return setSight;
				}
				set {
						setSight = value;
						setWalk = !value;
				}
		}

		public bool SetWalk {
				get {
						return setWalk;
				}
				set {
						setWalk = value;
						setSight = !value;
				}
		}

		/// <summary>
		/// World units added per frame for each held key; it is not scaled by deltaTime.
		/// </summary>
		private float camSpeed = 0.1f;
		/// <summary>
		/// World point under the cursor at the end of the previous frame (reset at the end of
		/// Update), so each drag delta covers a single frame.
		/// </summary>
		private Vector3 clickdown;
		/// <summary>
		/// Accumulated world distance dragged while the button is held, and reset on release. Above
		/// 0.5, which is less than one 0.64 tile, the gesture counts as a drag, not a click.
		/// </summary>
		private float dragAmount = 0f;
		private float dragThreshold = 0.5f;
		/// <summary>
		/// True while a left press that began inside the minimap square is held.
		/// </summary>
		private bool mapClick = false;
		private Tile clickDownTile;
		private Tile rightClickDownTile;

		/// <summary>
		/// False while the pointer is over a UI object, so HUD clicks don't also select tiles.
		/// </summary>
		private bool CanHandleClick {
				get {
						EventSystem current = EventSystemManager.currentSystem;
						return !current.IsPointerOverEventSystemObject ();
				}
		}

		private Tile _selectedTile;

		public Tile selectedTile {
				get {
						return _selectedTile;
				}
				private set {
						// The order matters: the path and HUD are refreshed before and after the
						// field changes, and HUD.UpdateState runs after the field holds the new
						// tile.
						tileSelector.gameObject.SetActive (value != null);
						if (value != null) {
								tileSelector.transform.localPosition = value.transform.localPosition;
						}
						if (value != null && value.guard != null) {
								pathingGrid.SetPath (value.guard);
						} else {
								pathingGrid.ClearPath ();
						}
						_selectedTile = value;
						hud.UpdateState ();
				}
		}

		// Use this for initialization
		void Awake ()
		{
				instance = this;
				tileSelector.gameObject.SetActive (false);
		}

		void Start ()
		{
				Vector3 pos = mainCamera.transform.position;
				// Integer division picks the middle tile, and 0.32 is half a tile. Example: width
				// 21 gives 10 * 0.64 + 0.32 = 6.72.
				pos.x = (level.width / 2) * Tile.size + 0.32f;
				pos.y = (level.height / 2) * Tile.size + 0.32f;
				mainCamera.transform.position = pos;
				editBGMusic.volume = 1.0f;
				gameBGMusic.volume = 0.0f;
		}

		// Update is called once per frame
		void Update ()
		{
				// Fades at 0.7 volume per second, so a full crossfade takes about 1.4 s; game
				// music is always the complement of edit music.
				float fadeTime = Time.deltaTime * 0.7f;
				if (!EditMode) {
						fadeTime *= -1;
				}

				editBGMusic.volume = Mathf.Clamp (editBGMusic.volume + fadeTime, 0.0f, 1.0f);
				gameBGMusic.volume = 1.0f - editBGMusic.volume;

				Vector3 worldPos = mainCamera.ScreenToWorldPoint (Input.mousePosition);

				// FloorToInt makes a point just left of the map, such as x = -0.1, give index -1,
				// which the bounds checks below reject.
				int x = Mathf.FloorToInt (worldPos.x / Tile.size);
				int y = Mathf.FloorToInt (worldPos.y / Tile.size);

				tileTooltip.SetTile (Level.instance.SafeGetTile (x, y));

				if (Input.GetMouseButtonDown (0)) {
						clickdown = worldPos;
						clickDownTile = null;
						// The minimap test, in screen pixels, comes first, so a press there never
						// records clickDownTile.
						if (Input.mousePosition.x < Minimap.SizeOnScreen && Input.mousePosition.y < Minimap.SizeOnScreen) {
								mapClick = true;
						} else if (x < level.width && y < level.height && x >= 0 && y >= 0) {
								clickDownTile = level.GetTile (x, y);
						}
				} else if (Input.GetMouseButtonUp (0)) {
						if (mapClick) {
								mapClick = false;
						} else if (clickDownTile == selectedTile && selectedTile != null && selectedTile.Defence != null && dragAmount > dragThreshold) {
								Defence movingDef = selectedTile.Defence;
								Tile newTile = movingDef.Origin;
								Tile origTile = newTile;

								if (x < level.width && y < level.height && x >= 0 && y >= 0) {
										Tile clickedTile = Level.instance.GetTile (x, y);
										// A terminal occupies two tiles: the clicked one and the
										// one below it. A closed target tile with an open tile
										// below gives no alert, and the terminal returns to its
										// origin.
										if (typeof(Terminal) == movingDef.GetType ()) {
												if (clickedTile.Open && clickedTile.Down.Open) {
														newTile = clickedTile;
												} else if (!clickedTile.Down.Open) {
														PushAlert ("Terminals Must have an open space below them");
												}
										} else if (clickedTile.Open) {
												newTile = clickedTile;
										} else {
												PushAlert ("You can't place that there");
										}
								}

								Vector3 tempPos = newTile.transform.localPosition;
								// Keeps the defence's own z, so only x and y snap to the tile.
								tempPos.z = movingDef.transform.localPosition.z;
								movingDef.transform.localPosition = tempPos;

								movingDef.Origin = newTile;
								selectedTile = newTile;

								if (typeof(Structure).IsAssignableFrom (movingDef.GetType ())) {
										origTile.structure = null;
										// The terminal's paired guard moves with it, from the tile
										// below the old position to the tile below the new one.
										if (typeof(Terminal) == movingDef.GetType ()) {
												Terminal term = (Terminal)movingDef;
												origTile.Down.structure = null;
												origTile.Down.guard = null;
												term.guard.transform.localPosition = newTile.Down.transform.localPosition;
												newTile.Down.guard = term.guard;
												newTile.Down.structure = term;
												term.guard.Origin = newTile.Down;
										}
								} else if (typeof(Guard) == movingDef.GetType () || typeof(Guard).IsAssignableFrom (movingDef.GetType ())) {
										// The guard's origin has changed, so its route is rebuilt
										// from the new tile.
										origTile.guard = null;
										Guard g = (Guard)movingDef;
										g.RebuildRoute ();
								}
								// This is set after the old tile was cleared, so dropping onto the
								// original tile still leaves the defence in place.
								newTile.Defence = movingDef;
								selectedTile = selectedTile;
						} else if (CanHandleClick && clickDownTile != null && x == clickDownTile.x && y == clickDownTile.y && level.Paused) {
								// Route mode expects the selected tile to hold a guard.
								if (RouteMode) {
										if (level.isPassable (x, y)) {

												if (SetSight) {
														selectedTile.guard.AddLookingNode (level.GetTile (x, y));
												} else {
														selectedTile.guard.AddWalkingNode (level.GetTile (x, y));
												}

												pathingGrid.SetPath (selectedTile.guard);
										}
								} else if (dragAmount < dragThreshold) {
										if (selectedTile != level.GetTile (x, y)) {
												selectedTile = level.GetTile (x, y);
										} else {
												selectedTile = null;
										}
								}
						}
						dragAmount = 0.0f;
						hud.UpdateState ();
				}

				if (Input.GetMouseButtonDown (1)) {
						if (x < level.width && y < level.height && x >= 0 && y >= 0) {
								rightClickDownTile = Level.instance.GetTile (x, y);
						}
				}
				if (Input.GetMouseButtonUp (1)) {

						// Right click adds a node only when released on the pressed tile, the tile
						// is passable and a guard is selected. RouteMode is not checked.
						if (rightClickDownTile != null && x == rightClickDownTile.x && y == rightClickDownTile.y && level.isPassable (x, y) && selectedTile != null && selectedTile.guard != null) {
								Guard routeGuard = selectedTile.guard;
								if (SetSight) {
										routeGuard.AddLookingNode (level.GetTile (x, y));
								} else {
										routeGuard.AddWalkingNode (level.GetTile (x, y));
								}
								pathingGrid.SetPath (routeGuard);
						}
						hud.UpdateState ();
				}



				Vector3 pos = mainCamera.transform.position;

				if (Input.GetMouseButton (0)) {
						if (mapClick) {
								SetMapToMouse ();
								pos = mainCamera.transform.position;
						} else {
								// This is how far the world point under the cursor slid this
								// frame. Moving the camera by it keeps the grabbed point under the
								// mouse.
								Vector3 diff = clickdown - mainCamera.ScreenToWorldPoint (Input.mousePosition);
								if (diff.magnitude > 0) {
										dragAmount += diff.magnitude;
										if (clickDownTile == selectedTile && selectedTile != null && selectedTile.Defence != null) {
												if (dragAmount > dragThreshold) {
														Defence mover = selectedTile.Defence;
														Vector3 movedTo = worldPos;
														// Offsets the cursor point by half a tile, 0.32, on
														// each axis while the defence follows the cursor.
														movedTo.x -= 0.32f;
														movedTo.y -= 0.32f;
														movedTo.z = mover.transform.localPosition.z;
														mover.transform.localPosition = movedTo;
												}
										} else {
												pos += diff;
										}
								}
						}
				}



				if (Input.GetKey ("up") || Input.GetKey ("w")) {
						pos.y += camSpeed;
				}
				if (Input.GetKey ("down") || Input.GetKey ("s")) {
						pos.y -= camSpeed;
				}
				if (Input.GetKey ("left") || Input.GetKey ("a")) {
						pos.x -= camSpeed;
				}
				if (Input.GetKey ("right") || Input.GetKey ("d")) {
						pos.x += camSpeed;
				}
				SetCameraPosition (pos);
				// Re-sampled after the camera moves, so next frame's diff measures only new mouse
				// motion.
				clickdown = mainCamera.ScreenToWorldPoint (Input.mousePosition);
		
		}

		/// <summary>
		/// Clamps the camera to x in [0, width*0.64] and y in [0, height*0.64]. Example: height 10
		/// caps y at 6.4.
		/// </summary>
		private void SetCameraPosition (Vector3 camPos)
		{
				if (level.height * Tile.size < camPos.y) {
						camPos.y = level.height * Tile.size;
				} else if (camPos.y < 0) {
						camPos.y = 0;
				}

				if (level.width * Tile.size < camPos.x) {
						camPos.x = level.width * Tile.size;
				} else if (camPos.x < 0) {
						camPos.x = 0;
				}
				mainCamera.transform.position = camPos;
		}

		private void SetMapToMouse ()
		{
				// Mouse pixels divided by the minimap size give a 0..1 ratio inside the square.
				// Example: a 1920 px wide screen gives SizeOnScreen 320, and mouse x 160 centres
				// the camera on half the map width.
				Vector2 clickRatio = Input.mousePosition / Minimap.SizeOnScreen;
				Vector3 clickLocation = mainCamera.transform.localPosition;
				clickLocation.x = clickRatio.x * Level.instance.width * Tile.size;
				clickLocation.y = clickRatio.y * Level.instance.height * Tile.size;
				SetCameraPosition (clickLocation);
		}

		//------------------------------
		//BUTTON METHODS
		//------------------------------

		public void GuardButtonPressed ()
		{
				// Toggles: it spawns a guard on an empty tile and removes an existing one.
				if (selectedTile.guard == null) {
						level.SpawnGuardAt (selectedTile);
				} else {
						level.RemoveGuardAt (selectedTile);
				}
				selectedTile = selectedTile;
		}

		public void CameraButtonPressed ()
		{
				level.SpawnCameraAt (selectedTile);
		}

		public void TerminalButtonPressed ()
		{
				level.SpawnTerminalAt (selectedTile);
		}

		public void RemoveStructureButtonPressed ()
		{
				level.RemoveStructreAt (selectedTile);
		}

		public void RouteButtonPressed ()
		{
				RouteMode = !RouteMode;
		}

		public void ClearRouteButtonPressed ()
		{
				selectedTile.guard.ClearPatrol ();
				selectedTile = selectedTile;
		}

		public void RotateGuardButtonPressed ()
		{
				// Each press adds a quarter turn; the value is not wrapped here.
				selectedTile.guard.Direction += 90;
		}

		public void RotateStructureButtonPressed ()
		{
				selectedTile.structure.Direction += 90;
		}


		public void BeginGame ()
		{
				level.BeginGame ();
				// If the level stays paused after level.BeginGame, edit mode and the selection are
				// kept.
				if (!level.Paused) {
						editMode = false;
						pathingGrid.ClearPath ();
						selectedTile = null;
				}
				hud.UpdateState ();
		}

		public void BeginEdit ()
		{
				EditMode = true;
		}

		public void SomethingChanged ()
		{
				hud.UpdateState ();
		}

		public void PushAlert (string text)
		{
				hud.PushAlert (text);
		}
}
