/*
 * Moves one intruder across the level grid toward a target valuable and then to an exit, using its
 * own per-intruder A* grid. Init snapshots passability, movement cost and danger for every tile
 * into `tiles`, then plans a path to the target. Each unpaused frame, Update does one of four
 * things, checked in order: fade out after capture, walk the current path, take the target and
 * re-plan to the nearest exit, or report escape to the Mastermind. Locked tiles on the path stop
 * movement until picking unlocks them. Run abandons the target and plans an escape path.
 */
using System.Collections.Generic;
using UnityEngine;
using Extensions;

public class Intruder : MonoBehaviour {
    /// <summary>
    /// Set by Init and cleared by Run; once the path ends, a non-null target with no loot makes
    /// Update call Capture instead of Escape.
    /// </summary>
    public Valuable target;
    public Valuable loot;

    private Mastermind mastermind;

    /// <summary>
    /// Private grid indexed [x, y], filled by Init; its costs change only when this intruder
    /// unlocks a tile.
    /// </summary>
    private PathTile[,] tiles;
    private List<PathTile> path;
    /// <summary>
    /// Current is the tile being walked toward; null means no path is being followed, which lets
    /// Update fall through to the capture or escape branches.
    /// </summary>
    private IEnumerator<PathTile> path_iterator;

    [SerializeField] private SpriteRenderer mainSprite;
    private Guard captor;

    [SerializeField] private float speed = 6.0f;
    private float alpha = 1;
    private float fadeTime = 1;

    /// <summary>
    /// Grid column nearest the intruder's position, e.g. local x 1.3 gives 1.3 / 0.64 ≈ 2.03, so
    /// column 2; y works the same way.
    /// </summary>
    public int x { get { return Mathf.RoundToInt(transform.localPosition.x / Level.TILE_SIZE); } }
    public int y { get { return Mathf.RoundToInt(transform.localPosition.y / Level.TILE_SIZE); } }

    void Start() {

	}

    void Update() {
        if (Level.instance.Paused) {
            return;
        }
        // Once captured, the intruder stops moving and its alpha drops by deltaTime / fadeTime
        // each frame; with fadeTime 1 it is fully transparent after one second, and only then is
        // the Mastermind told.
        if (captor != null) {
            alpha -= Time.deltaTime / fadeTime;
            Color newColor = Color.white;
            newColor.a = alpha;
            mainSprite.color = newColor;
            if (alpha <= 0) {
                mastermind.IntruderCaught(this, captor);
            }
        } else if (path_iterator != null) {
            // Distance this frame may cover, e.g. speed 6 and deltaTime 0.02 give 0.12 units,
            // under a fifth of a 0.64 tile. The loop spends it across as many tiles as it reaches.
            float dt = speed * Time.deltaTime;
            while (dt > 0) {
                PathTile next_tile = path_iterator.Current;
                Tile t = Level.instance.GetTile(next_tile.x, next_tile.y);
                if (t.Unlocked) {
                    Vector3 intruder_pos = this.transform.localPosition;
                    Vector3 tile_pos = intruder_pos;
                    tile_pos.x = next_tile.x * Level.TILE_SIZE;
                    tile_pos.y = next_tile.y * Level.TILE_SIZE;
                    float dist = (tile_pos - intruder_pos).magnitude;
                    // Too far to reach this frame, so step partway along the straight line and use
                    // up the whole budget.
                    if (dist > dt) {
                        Vector3 dir = tile_pos - intruder_pos;
                        dir.Normalize();
                        this.transform.localPosition = intruder_pos + dir * dt;
                        dt = 0;
                    } else {
                        // The tile is reached: snap onto it, keep the leftover distance and
                        // advance the iterator.
                        this.transform.localPosition = tile_pos;
                        dt -= dist;
                        if (!path_iterator.MoveNext()) {
                            path_iterator = null;
                            break;
                        } else {
                            // A costlier next tile ends the frame's movement early, so leftover
                            // distance is not carried onto it.
                            if (path_iterator.Current.cost > 1) {
                                break;
                            }
                        }
                    }
                } else {
                    // A locked tile blocks movement; each frame adds picking time, and once it
                    // opens its path cost drops to 1 so later plans no longer avoid it.
                    t.Pick(Time.deltaTime);
                    if (t.Unlocked) {
                        tiles[t.x, t.y].cost = 1;
                    }
                    break;
                }
            }
        } else if (target != null && loot == null) {
            // The path has ended at the target while nothing is carried, so take it and plan a
            // route to an exit. A null target (after Run) or a held loot leads to Escape instead.
            mastermind.Capture(this, target);
            path = createEscapePath();
            path_iterator = path.GetEnumerator();
            path_iterator.MoveNext();
        } else {
            mastermind.Escape(this);
        }
    }

    /// <summary>
    /// Plans a path to every exit the Mastermind lists and keeps the one with the fewest tiles, not
    /// the lowest total cost. Returns null when no exit is reachable.
    /// </summary>
    List<PathTile> createEscapePath() {
        List<Tile> exits = mastermind.CreateExitList(this);
        List<List<PathTile>> pathToReachableExits = new List<List<PathTile>>();
        foreach (Tile exit in exits) {
            pathToReachableExits.Add(CreatePath(tiles[exit.x, exit.y]));
        }
        List<PathTile> shortestPath = null;
        foreach (List<PathTile> path in pathToReachableExits) {
            if (path != null && (shortestPath == null || path.Count < shortestPath.Count)) {
                shortestPath = path;
            }
        }

        return shortestPath;
    }

    /// <summary>
    /// A* over `tiles` from the intruder's current grid cell to goal. It uses Manhattan distance as
    /// the heuristic, and returns the tile list from start to goal, or null if the open set empties
    /// first.
    /// </summary>
    List<PathTile> CreatePath(PathTile goal) {
        //Note: We've assumed that it is impossible to exit the map without 
        //finding a door from the starting location
        PathTile start = tiles[x, y];

        //A* 
        List<PathTile> closedset = new List<PathTile>(); // The set of nodes already evaluated.
        List<PathTile> openset = new List<PathTile>(); // The set of tentative nodes to be evaluated, initially containing the start node
        openset.Add(start);

        Dictionary<PathTile, PathTile> came_from = new Dictionary<PathTile, PathTile>(); // The map of navigated nodes.
        Dictionary<PathTile, int> g_score = new Dictionary<PathTile, int>();
        Dictionary<PathTile, int> f_score = new Dictionary<PathTile, int>();

        g_score[start] = 0; // Cost from start along best known path. 
        // Estimated total cost from start to goal through y.
        f_score[start] = start - goal;

        while (openset.Count > 0) {
            PathTile current = null; //the node in openset having the lowest f_score[] value
            // Linear scan for the lowest f score; the strict < keeps the first tile found on ties,
            // so openset order, which follows neighbour order, breaks ties.
            foreach (PathTile tile in openset) {
                if (current == null || f_score[tile] < f_score[current]) {
                    current = tile;
                }
            }
            if (current == goal) {
                return ReconstructPath(came_from, goal);
            }

            openset.Remove(current);
            closedset.Add(current);
            List<PathTile> neighbours = available(current);
            foreach (PathTile neighbour in neighbours) {
                if (closedset.Contains(neighbour)) // Ignore the neighbor which is already evaluated.
                    continue;

                // A step costs its Manhattan distance (always 1 between neighbours) plus the
                // entered tile's danger and cost, e.g. danger 2 and cost 6 make a step of 9.
                int tentative_g_score = g_score[current] + (current - neighbour) + neighbour.danger + neighbour.cost; // dist_between(current,neighbor)

                // New tiles are always recorded; a tile already open is updated only when this
                // route is strictly cheaper.
                if (!openset.Contains(neighbour) || tentative_g_score < g_score[neighbour]) {// Discover a new node
                    came_from[neighbour] = current;
                    g_score[neighbour] = tentative_g_score;
                    f_score[neighbour] = g_score[neighbour] + (neighbour - goal);
                    if (!openset.Contains(neighbour)) {
                        openset.Add(neighbour);
                    }
                }
            }
        }
        //No route found!
        return null;
    }

    //Used to reconstruct the recorded path
    private List<PathTile> ReconstructPath(Dictionary<PathTile, PathTile> came_from, PathTile current_node) {
        // Walks came_from back recursively. Only the start tile has no entry, so the list begins
        // with the tile the intruder stands on, and Update advances past it at once because its
        // distance is 0.
        if (came_from.ContainsKey(current_node)) {
            List<PathTile> p = ReconstructPath(came_from, came_from[current_node]);
            p.Add(current_node);
            return p;
        } else {
            List<PathTile> p = new List<PathTile>();
            p.Add(current_node);
            return p;
        }
    }

    /// <summary>
    /// Returns the in-bounds, passable tiles among the four orthogonal neighbours; diagonals are
    /// never used.
    /// </summary>
    private List<PathTile> available(PathTile p) {
        List<PathTile> open = new List<PathTile>();
        if (p.x > 0 && tiles[p.x - 1, p.y].passable) {
            open.Add(tiles[p.x - 1, p.y]);
        }
        if (p.y > 0 && tiles[p.x, p.y - 1].passable) {
            open.Add(tiles[p.x, p.y - 1]);
        }
        if (p.x < tiles.GetLength(0) - 1 && tiles[p.x + 1, p.y].passable) {
            open.Add(tiles[p.x + 1, p.y]);
        }
        if (p.y < tiles.GetLength(1) - 1 && tiles[p.x, p.y + 1].passable) {
            open.Add(tiles[p.x, p.y + 1]);
        }
        // Order after Shuffle decides which neighbour enters openset first, and so which of
        // equally scored routes A* follows.
        open.Shuffle();
        return open;
    }

    /// <summary>
    /// Must run before the first Update, because it sets mastermind, tiles and path. It also resets
    /// the fade and captor state.
    /// </summary>
    public void Init(Valuable v, Mastermind mastermind) {
        this.mastermind = mastermind;
        target = v;

        tiles = new PathTile[Level.instance.width, Level.instance.height];
        for (int x = 0; x < tiles.GetLength(0); x++) {
            for (int y = 0; y < tiles.GetLength(1); y++) {
                tiles[x, y] = new PathTile(x, y);
                tiles[x, y].passable = Level.instance.isPassable(x, y);
                float c = this.mastermind.GetCost(x, y);
                // Scales the Mastermind's cost by tiles per second and adds 1, e.g. cost 0.5 at
                // speed 6 gives 0.5 × 6 / 0.64 ≈ 4.69, rounded to 5, so the stored cost is 6. The
                // +1 keeps every tile at cost 1 or more.
                c *= (speed / Level.TILE_SIZE );
                tiles[x, y].cost = Mathf.RoundToInt(c) + 1; // Add 1 as a artibrarily chosen value.
                tiles[x, y].danger = this.mastermind.GetDanger(x, y);
            }
        }

        // Plans toward the target's tile; the assert requires a route to it to exist.
        PathTile pathStart = tiles[target.x, target.y];
        path = CreatePath(pathStart);
        DebugUtils.Assert(!(path == null));
        path_iterator = path.GetEnumerator();
        path_iterator.MoveNext();
        alpha = 1;
        mainSprite.color = Color.white;
        captor = null;
    }

    /// <summary>
    /// Parents the valuable to this intruder at zero offset, so it moves with the intruder.
    /// </summary>
    public void GiveLoot(Valuable valuable) {
        loot = valuable;
        valuable.transform.parent = this.transform;
        valuable.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Clearing target makes Update call Escape instead of Capture when this new path ends.
    /// </summary>
    public void Run() {
        target = null;
        path = createEscapePath();
        path_iterator = path.GetEnumerator();
        path_iterator.MoveNext();
    }

    public void Captured(Guard captor) {
        this.captor = captor;
    }

    public bool IsCaptured() {
        return captor != null;
    }

    /// <summary>
    /// A captured intruder counts as inactive even while it is still fading out.
    /// </summary>
    public bool IsActive() {
        return !IsCaptured() && gameObject.activeInHierarchy;
    }

    public class PathTile {
        public bool passable = true;
        public int cost = 1;
        public int danger = 0;
        public int x;
        public int y;

        public PathTile(int i, int j) {
            x = i;
            y = j;
            passable = true;
            cost = 1;
            danger = 0;
        }

        /// <summary>
        /// Manhattan distance between two tiles, e.g. (1,2) - (4,0) = 3 + 2 = 5.
        /// </summary>
        public static int operator -(PathTile p1, PathTile p2) {
            return Mathf.Abs(p1.x - p2.x) + Mathf.Abs(p1.y - p2.y);
        }
    }

}
