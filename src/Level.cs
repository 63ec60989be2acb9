/*
 * Builds and runs one level as a scene-wide singleton, reachable through Level.instance. Awake
 * reads the JSON level data and creates the tile grid, walls, doors, colliders, entrances, exits
 * and valuables. Later, placing and removing guards, cameras and terminals spends and refunds the
 * budget. Each frame it lights the shadow map from guards and cameras. The Mastermind and
 * intruders report captures, returns and thefts here, which move valuables between the on-site,
 * missing and stolen lists. TimeUp and BeginGame advance through the stages until Won.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class Level : MonoBehaviour {
    public const float TILE_SIZE = 0.64f;

    public static Level instance;
    /// <summary>
    /// Static, so data set before the scene loads is used; when it is null, Awake loads the
    /// defaultLevel resource instead.
    /// </summary>
    public static SimpleJSON.JSONNode levelData;
    [SerializeField]
    private LevelUIManager levelUIManager;
    [SerializeField]
    private EntityFactory entityFactory;
    [SerializeField]
    private Mastermind mastermind;
    [SerializeField]
    private string defaultLevel = "smallLevel";

    private int _width, _height;
    private int budget;

    private ShadowMap shadowMap;

    /// <summary>
    /// Indexed [x, y] with x below width and y below height; tile (i, j) sits at local position (i
    /// × TILE_SIZE, j × TILE_SIZE).
    /// </summary>
    private Tile[,] tiles;
    private List<Entrance> entrances;
    private List<Tile> exits;
    private List<Valuable> valuables;
    private List<Valuable> missingValuables;
    private List<Valuable> stolenValuables;

    private List<SimpleJSON.JSONNode> stages;

    public class Entrance {
        public Tile tile;
        public string type;
    }

    //Parent objects
    private GameObject valuableParent;
    private GameObject wallParent;
    private GameObject defenceParent;

    //Stage
    private int stage;
    /// <summary>
    /// True only when no valuable remains on its spot or is in transit, meaning every one has been
    /// stolen.
    /// </summary>
    public bool Lost { get { return (valuables.Count == 0 && missingValuables.Count == 0); } }
    /// <summary>
    /// stage rises once per TimeUp, so this becomes true after the last stage's time runs out.
    /// </summary>
    public bool Won { get { return stage == stages.Count; } }
    public int Stage { get { return stage; } }
    
    private List<Guard> guards;
    private List<Structure> structures;
    
    //Controll
    private bool paused = true;
    private float gameSpeed = 1;

    public static float[] Speeds = new float[] { 0.5f, 1f, 2f, 4f };

    public bool Paused {
        get {
            return paused;
        }
        private set {
            paused = value;
        }
    }
    
    public float GameSpeed {
        get {
            return gameSpeed;
        }
        set {
            gameSpeed = value;
            // Also sets Unity's global time scale, so every deltaTime-driven movement speeds up or
            // slows down with it.
            Time.timeScale = gameSpeed;
        }
    }

    public int width {
        get {
            return _width;
        }
        private set {
            _width = value;
        }
    }

    public int height {
        get {
            return _height;
        }
        private set {
            _height = value;
        }
    }
    public int Budget {
        get {
            return budget;
        }

        private set {
            budget = value;
        }
    }
    
    void Awake() {
        if(Level.levelData == null) {
            TextAsset asset = Resources.Load<TextAsset>("Levels/" + defaultLevel);
            Level.levelData = SimpleJSON.JSONNode.Parse(asset.ToString());
        }

        // Assigned before any tile is created, so code run during setup can already reach the
        // instance.
        Level.instance = this;
        width = Level.levelData["width"].AsInt;
        height = Level.levelData["height"].AsInt;

        tiles = new Tile[width, height];
        GameObject tileParent = new GameObject("Tiles");
        tileParent.transform.parent = this.transform;
        for (int i = 0; i < width; i++) {
            for (int j = 0; j < height; j++) {
                Tile tile = entityFactory.CreateEntity<Tile>(tileParent.transform, new Vector3(i * TILE_SIZE, j * TILE_SIZE, 0));
                tile.name = "Tile (" + i + ", " + j + ")";
                tiles[i, j] = tile;
            }
        }

        shadowMap = GetComponentInChildren<ShadowMap>();
        shadowMap.Init(this);
        
        Budget = Level.levelData["budget"].AsInt;

        stages = new List<SimpleJSON.JSONNode>();
        foreach (SimpleJSON.JSONNode stage in Level.levelData["stages"].AsArray) {
            stages.Add(stage);
        }

        foreach (SimpleJSON.JSONNode wall in Level.levelData["walls"].AsArray) {
            int x = wall["x"].AsInt;
            int y = wall["y"].AsInt;
            tiles[x, y].setWall(true);
        }

        foreach (SimpleJSON.JSONNode door in Level.levelData["doors"].AsArray) {
            int x = door["x"].AsInt;
            int y = door["y"].AsInt;
            tiles[x, y].setDoor(door);
        }
        // Runs after walls and doors are placed, because it reads hasWall for neighbouring tiles.
        setupColliders();


        defenceParent = new GameObject("Defences");
        defenceParent.transform.parent = this.transform;
        // Defences sit at z -2 and valuables at z -1, in front of the tiles.
        defenceParent.transform.localPosition = new Vector3(0, 0, -2);

        guards = new List<Guard>();
        structures = new List<Structure>();

        entrances = new List<Entrance>();
        foreach (SimpleJSON.JSONNode door in Level.levelData["entrances"].AsArray) {
            Entrance entrance = new Entrance();
            entrance.tile = tiles[door["x"].AsInt, door["y"].AsInt];
            entrance.type = door["type"].Value;
            // Only the "vent" type changes the entrance tile's feature sprite.
            if(entrance.type == "vent") {
                entrance.tile.feature.sprite = Resources.Load<Sprite>("Art/vent");
            }
            entrances.Add(entrance);
        }

        exits = new List<Tile>();
        foreach (SimpleJSON.JSONNode door in Level.levelData["exits"].AsArray) {
            exits.Add(tiles[door["x"].AsInt, door["y"].AsInt]);
        }

        valuables = new List<Valuable>();
        valuableParent = new GameObject("Valuables");
        valuableParent.transform.parent = this.transform;
        valuableParent.transform.localPosition = new Vector3(0, 0, -1);
        foreach (SimpleJSON.JSONNode valuable in Level.levelData["valuables"].AsArray) {
            valuables.Add(CreateValuable(valuable));
        }

        missingValuables = new List<Valuable>();
        stolenValuables = new List<Valuable>();
    }

    /// <summary>
    /// For each wall or door tile, flags which orthogonal neighbours are walls or doors and passes
    /// them to SetCollider in the order left, right, up, down. "Up" is j + 1, because y grows with
    /// height.
    /// </summary>
    private void setupColliders() {
        for (int i = 0; i < width; i++) {
            for (int j = 0; j < height; j++) {
                Tile tile = tiles[i, j];
                if (!tile.passable || tile.isDoor) {
                    bool wall_up = false;
                    bool wall_down = false;
                    bool wall_left = false;
                    bool wall_right = false;

                    if (i> 0) {
                        if (hasWall(i-1, j)) {
                            wall_left = true;
                        }
                    }
                    if (i < tiles.GetLength(0)-1) {
                        if (hasWall(i + 1, j)) {
                            wall_right = true;
                        }
                    }
                    if (j > 0) {
                        if (hasWall(i, j - 1)) {
                            wall_down = true;
                        }
                    }
                    if (j < tiles.GetLength(1)-1) {
                        if (hasWall(i, j + 1)) {
                            wall_up = true;
                        }
                    }
                    tile.SetCollider( wall_left, wall_right, wall_up, wall_down);
                }
            }
        }
    }

    void Update() {
        if (LevelUIManager.instance.EditMode) {
            // Edit mode lights every tile; otherwise lighting is rebuilt from scratch every frame
            // as cones of range 4.5 from each guard and camera. Both paths end in UpdateLight.
            shadowMap.LightAll();
        } else {
            shadowMap.ClearLight();
            foreach (Guard guard in guards) {
                shadowMap.LightTiles(guard.transform.localPosition, 4.5f, guard.Direction, 1.6057029f);
            }
            foreach (SecurityCamera camera in GetListOfDefence<SecurityCamera>()) {
                shadowMap.LightTiles(camera.transform.localPosition, 4.5f, camera.Direction, 1.6057029f);
            }
        }

        shadowMap.UpdateLight();
    }

    private Valuable CreateValuable(SimpleJSON.JSONNode node) {
        int x = node["x"].AsInt;
        int y = node["y"].AsInt;
        int worth = node["worth"].AsInt;
        string description = node["description"].Value;

        Valuable valuable = entityFactory.CreateEntity<Valuable>(valuableParent.transform, GetTile(x,y));

        valuable.origin = tiles[x, y];
        valuable.worth = worth;
        valuable.description = description;

        tiles[x, y].valuable = valuable;
        return valuable;
    }

    public bool isPassable(int x, int y) {
        return tiles[x, y].passable;
    }

    public bool hasWall(int x, int y) {
        // Doors count as walls here, both for collider building and for any caller.
        return !isPassable(x, y) || tiles[x,y].isDoor;
    }

    public bool isOpen(int x, int y) {
        return tiles[x, y].Open;
    }

    /// <summary>
    /// No bounds check, so out-of-range coordinates throw IndexOutOfRangeException; SafeGetTile
    /// returns null instead.
    /// </summary>
    public Tile GetTile(int x, int y) {
        return tiles[x, y];
    }

    public Tile SafeGetTile(int x, int y) {
        if(x >= 0 && x < width && y >= 0 && y < height) {
            return tiles[x, y];
        }
        return null;
    }

    public List<Entrance> GetEntrances() {
        // Returns a new list, so callers can add or remove items without changing the level's own
        // list; GetExits and GetValuables do the same.
        return new List<Entrance>(entrances);
    }

    public List<Tile> GetExits() {
        return new List<Tile>(exits);
    }

    public List<Valuable> GetValuables() {
        return new List<Valuable>(valuables);
    }

    public float GetTime() {
        return mastermind.StageTimer;
    }

    public void SpawnGuardAt(int x, int y) {
        SpawnGuardAt(GetTile(x, y));
    }

    public void SpawnGuardAt(Tile tile) {
        // Placement needs a non-null, open tile and enough budget; only a short budget shows an
        // alert, and other failures do nothing.
        if (tile != null && tile.Open && budget >= entityFactory.GetCost<Guard>()) {
            budget -= entityFactory.GetCost<Guard>();
            Guard guard = entityFactory.CreateEntity<Guard>(defenceParent.transform, tile);
            guards.Add(guard);
            guard.Origin = tile;
            tile.guard = guard;
        }else if(budget < entityFactory.GetCost<Guard>()) {
            LevelUIManager.instance.PushAlert("You can't afford that right now");
        }
    }

    public void SpawnCameraAt(int x, int y) {
        SpawnCameraAt(GetTile(x, y));
    }

    public void SpawnCameraAt(Tile tile) {
        if(tile != null && tile.Open && budget >= entityFactory.GetCost<SecurityCamera>()) {
            budget -= entityFactory.GetCost<SecurityCamera>();
            SecurityCamera camera = entityFactory.CreateEntity<SecurityCamera>(defenceParent.transform, tile);
            structures.Add(camera);
            camera.Origin = tile;
            tile.structure = camera;
            // Links to the first terminal found, or null when none has been placed yet.
            camera.Terminal = GetListOfDefence<Terminal>().FirstOrDefault();
            camera.Init();
        }else if(budget < entityFactory.GetCost<SecurityCamera>()) {
            LevelUIManager.instance.PushAlert("You can't afford that right now");
        }
    }

    public void SpawnTerminalAt(int x, int y) {
        SpawnTerminalAt(GetTile(x, y));
    }

    public void SpawnTerminalAt(Tile tile) {
        if (tile != null && tile.Open && budget >= entityFactory.GetCost<Terminal>()) {
            // The terminal also occupies the tile below it, as a chair. Its TerminalGuard is
            // spawned there, and the terminal's cost is the only cost charged.
            Tile chairTile = GetTile(tile.x, tile.y -1);
            budget -= entityFactory.GetCost<Terminal>();
            Terminal terminal = entityFactory.CreateEntity<Terminal>(defenceParent.transform, tile);
            structures.Add(terminal);
            terminal.Origin = tile;
            tile.structure = terminal;
            chairTile.structure = terminal;
            terminal.ChairTile = chairTile;

            TerminalGuard guard = entityFactory.CreateEntity<TerminalGuard>(defenceParent.transform, tile.Down);
            guards.Add(guard);
            terminal.guard = guard;

            //Connect with cameras
            foreach(SecurityCamera camera in GetListOfDefence<SecurityCamera>()) {
                // Every existing camera is relinked to this newest terminal.
                camera.Terminal = terminal;
            }
            terminal.Init();
        }else if(budget < entityFactory.GetCost<Terminal>()) {
            LevelUIManager.instance.PushAlert("You can't afford that right now");
        }
    }

    public void RemoveGuardAt(Tile tile) {
        if(tile != null && tile.guard != null) {
            Guard g = tile.guard;
            budget += g.cost;
            tile.guard = null;
            guards.Remove(g);
            GameObject.Destroy(g.gameObject);
        }
    }

    public void RemoveStructreAt(Tile tile) {
        if (tile != null && tile.structure != null) {
            Structure s = tile.structure;
            // Deinit runs before the refund and destruction. For an exact Terminal type, both of
            // its tiles are cleared and the guard on the chair tile is removed.
            s.Deinit();
            budget += s.cost;
            if(typeof(Terminal) == s.GetType()) {
                Terminal t = (Terminal)s;
                t.ChairTile.structure = null;
                t.Origin.structure = null;
                RemoveGuardAt(t.Origin.Down);
            }
            tile.structure = null;
            structures.Remove(s);
            GameObject.Destroy(s.gameObject);
        }
    }

    public int GetNumberOfEntity(System.Type type) {
        int i = 0;
        foreach(Guard g in guards) {
            // IsAssignableFrom also matches subclasses, so counting typeof(Guard) includes
            // TerminalGuards.
            if(type == g.GetType() || type.IsAssignableFrom(g.GetType())) {
                i++;
            }
        }

        foreach(Structure s in structures) {
            if (type == s.GetType() || type.IsAssignableFrom(s.GetType())) {
                i++;
            }
        }
        return i;
    }

    public List<Intruder> GetListOfIntruders() {
        return mastermind.ActiveAgents;
    }

    public List<Defence> GetListOfDefence() {
        return GetListOfDefence<Defence>();
    }

    public List<T> GetListOfDefence<T>() {
        List<T> l = new List<T>();
        foreach (Guard g in guards) {
            if (typeof(T) == g.GetType() || typeof(T).IsAssignableFrom(g.GetType())) {
                // Casting through object is needed because T has no constraint linking it to Guard
                // or Structure.
                l.Add((T)(object)g);
            }
        }
        foreach (Structure s in structures) {
            if (typeof(T) == s.GetType() || typeof(T).IsAssignableFrom(s.GetType())) {
                l.Add((T)(object)s);
            }
        }
        return l;
    }

    /// <summary>
    /// stage must be below stages.Count, since it indexes stages; this starts play at normal 1x
    /// speed and then starts every defence.
    /// </summary>
    public void BeginGame() {
        paused = false;
        GameSpeed = Speeds[1];
        mastermind.SetStage(stages[stage]);
        foreach (Defence d in GetListOfDefence()) {
            d.Begin();
        }
    }

    public void IntruderCaught(Guard guard, Intruder intruder) {
        intruder.Captured(guard);
        AudioSource.PlayClipAtPoint(Resources.Load<AudioClip>("Sounds/AlertSound"), guard.transform.position);
    }

    /// <summary>
    /// Moves the valuable from on-site to missing and clears its origin tile's link, while the
    /// intruder now carries it.
    /// </summary>
    public void ValuableCaptured(Intruder intruder, Valuable valuable) {
        intruder.GiveLoot(valuable);
        valuables.Remove(valuable);
        missingValuables.Add(valuable);
        valuable.origin.valuable = null;
    }

    /// <summary>
    /// Reverses ValuableCaptured: the valuable goes back under valuableParent, one unit in front of
    /// its origin tile, and the tile link is restored.
    /// </summary>
    public void ValuableReturned(Valuable valuable) {
        valuable.transform.parent = valuableParent.transform;
        Vector3 pos = valuable.origin.transform.localPosition;
        pos.z -= 1;
        valuable.transform.localPosition = pos;

        valuables.Add(valuable);
        missingValuables.Remove(valuable);
        valuable.origin.valuable = valuable;
    }

    /// <summary>
    /// A valuable carried out is hidden and counted as stolen; the game ends once nothing is left
    /// on site or in transit.
    /// </summary>
    public void ValuableStolen(Valuable valuable) {
        valuable.transform.parent = valuableParent.transform;
        valuable.gameObject.SetActive(false);
        missingValuables.Remove(valuable);
        stolenValuables.Add(valuable);
        if (Lost) {
            GameOver();
        }
    }

    public void GameOver() {
        paused = true;
        levelUIManager.SomethingChanged();
    }

    /// <summary>
    /// Ends a stage: it returns to edit mode and resets defences. It adds the worth of every
    /// valuable still on site to the budget, e.g. two valuables worth 100 and 250 add 350. Then it
    /// moves to the next stage.
    /// </summary>
    public void TimeUp() {
        paused = true;
        LevelUIManager.instance.BeginEdit();
        foreach (Defence d in GetListOfDefence()) {
            d.Reset();
        }
        foreach(Valuable v in valuables) {
            budget += v.worth;
        }
        stage++;
        GameSpeed = Speeds[1];
        levelUIManager.SomethingChanged();
    }
}
