using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

// Base defence class for guards.
public class Guard : Defence 
{
    public SpriteRenderer sightSprite;   // Sprite child used to show the guard's line of sight.

    [SerializeField]
    private LineRenderer line; // Line renderer used for catch animation

    [SerializeField]
    protected SpriteRenderer alertMark;  // "!" sprite displayed when the guard catches an intruder. 
    protected List<Tile> path;           // Current pathfinding route to the next patrol node.
    protected List<PatrolNode> patrolNodes; // The list of target nodes the guard has been tasked with reaching e.g. walk to tiles, look at tiles
    protected List<Tile> walkNodes;      // The list of tiles the guard has been tasked with walking across. 
    protected List<Tile> lookNodes;      // The list of tiles the guard has been tasked with looking at.
    protected IEnumerator<Tile> path_iterator;   // Used to keep track of how far along the path we are.
    protected IEnumerator<PatrolNode> patrol_iterator; // Used to keep track of which nodes we're trying to reach.
    protected float lineAlpha;           // Opacity of the catch animation; fades from 1 to 0 over the capture time.
    public float speed = 2.5f; 
    public float captureTime = 1f;       // How long it takes to alert the terminal (if applicable)
    public float turnSpeed = 360f;       // Turn speed in degrees per second. As guards only ever turn 90 degrees at a time, make this higher than 180 to keep the feel of instant turning.
    protected float waitTime = 0.5f;     // Time to wait on a tile before attempting to move again. To give the player or intruders a chance to react before the guard moves.

    public List<Tile> Path
    {
        get { return new List<Tile>(path); }
    }
    public List<PatrolNode> PatrolNodes
    {
        get { return new List<PatrolNode>(patrolNodes); }
    }
    public List<Tile> WalkNodes
    {
        get
        {
            List<Tile> result = new List<Tile>();
            foreach (PatrolNode n in patrolNodes)
            {
                if (n.nodeType == PatrolNode.Type.WALK)
                    result.Add(n.tile);
            }
            return result;
        }
    }
    public List<Tile> LookNodes
    {
        get
        {
            List<Tile> result = new List<Tile>();
            foreach (PatrolNode n in patrolNodes)
            {
                if (n.nodeType == PatrolNode.Type.LOOK)
                    result.Add(n.tile);
            }
            return result;
        }
    }

    // The starting tile for this guard.
    public override Tile Origin
    {
        set 
        {
            patrolNodes.RemoveAll(x => x.tile == origin);
            origin = value;
            patrolNodes.Insert(0, new PatrolNode(origin, PatrolNode.Type.WALK));
        }
    }
    // Direction the guard is looking, in degrees from the east, counter-clockwise.
    public override float Direction
    {
        set
        {
            base.Direction = value;
            Vector3 r = Vector3.zero;
            r.z = direction;
            sightSprite.transform.localEulerAngles = r;
        }
    }

    // Start off good, no target nodes, no objective on the path, no route etc...
    protected override void Awake() 
    {
        base.Awake();
        path = new List<Tile>();
        patrolNodes = new List<PatrolNode>();
    }
    // Always start by adding your current tile as a walk node, for bookkeeping.
    private void Start()
    {
        patrolNodes.Add(new PatrolNode(origin, PatrolNode.Type.WALK));
    }

    //Animate(), Look(), and Move() are broken out into separate functions to help 
    //with the guard behaving differently while being dragged around the level.
    private void Update()
    {
        Animate();
        if (Level.instance.Paused)
            return;
        Look();
        Move();
    }

    // Animate the "line" object showing when the guard has caught an intruder.
    protected virtual void Animate()
    {
        Color lineColor = Color.yellow;
        Color alertColor = Color.white;
        lineColor.a = lineAlpha;
        alertColor.a = lineAlpha;
        if (lineAlpha > 0)
            lineAlpha -= Time.deltaTime / captureTime;
        line.SetColors(lineColor, lineColor);
        alertMark.color = alertColor;
        alertColor.a = 0.25f - alertColor.a / 4;
        sightSprite.color = alertColor;
    }

    // Sense for nearby Intruders to trigger capturing.
    protected virtual void Look()
    {
        if (lineAlpha <= 0)
        {
            // Filter out any intruders already captured.
            inRange.RemoveAll(i => i.IsCaptured());
            foreach (Intruder intruder in inRange)
            {
                Vector2 worldPos = Vector2.zero;
                worldPos.x = intruder.transform.position.x + 0.32f; 
                worldPos.y = intruder.transform.position.y + 0.32f;

                // Offset by 0.32 to check the centre of the intruder's tile,
                // then check whether the guard can see that spot.
                if (this.CanSeeLocation(worldPos, false))
                {
                    Capture(intruder);
                    break;
                }

            }
        }
    }

    // Begins the capture animation for this guard.
    protected virtual void Capture(Intruder intruder) 
    {
        Vector3 offset = new Vector3(0.32f, 0.32f, 0.5f);
        Vector3 guard = transform.position + offset;
        Vector3 target = intruder.transform.position + offset;
        target.z = guard.z;
        line.SetPosition(0, guard);
        line.SetPosition(1, target);
        line.SetColors(Color.yellow, Color.yellow);
        lineAlpha = 1;
        Level.instance.IntruderCaught(this, intruder);
    }

    // Move the guard along its path, turning to face the next or current tile on patrol.
    protected virtual void Move()
    {
        if (waitTime > 0)
        {
            // Wait a little extra starting from each tile.
            waitTime -= Time.deltaTime;
            return;
        }
        Vector3 originalPosition = transform.localPosition;
        // Make sure the iterators are in a valid position.
        if (patrol_iterator == null)
        {
            patrol_iterator = patrolNodes.GetEnumerator();
            patrol_iterator.MoveNext();
        }
        PatrolNode patrolNode = patrol_iterator.Current;
        Vector3 objective = new Vector3(patrolNode.Objective.x * Tile.size, patrolNode.Objective.y * Tile.size, transform.localPosition.z);
        
        // If we're still a little bit away from completing our walk, take a step closer. 
        // How many steps? Let's try to use up all the movement we have for that frame.
        if (path.Count > 0 && lineAlpha <= 0)
        {
            float stepLength = speed * Time.deltaTime;
            // In case this is the first frame a path has been set, there won't be an iterator.
            if (path_iterator == null)
            {
                path_iterator = path.GetEnumerator();
                path_iterator.MoveNext();
            }
                
            while (stepLength > 0 && transform.localPosition != objective)
            {
                Vector3 current = transform.localPosition;
                Tile target = path_iterator.Current;
                Vector3 t = current;
                t.x = target.x * Tile.size;
                t.y = target.y * Tile.size;
                Vector3 walk = t - current;
                float distance = walk.magnitude;

                // If we're still a long way off, continue. If not, advance the iterator and try again.
                if (distance > stepLength)
                {
                    Vector3 walkDir = t - current;
                    walkDir.Normalize();
                    transform.localPosition = current + walkDir * stepLength;
                    // Don't have any distance left to move this step.
                    stepLength = 0;
                }
                else
                {
                    transform.localPosition = t;
                    stepLength -= distance;
                    if (!path_iterator.MoveNext())
                    {
                        path_iterator.Reset();
                        path_iterator.MoveNext();
                    }
                    waitTime = 0;
                    // Check for doors that need unlocking.
                    foreach (Tile nextTile in target.Adjacent)
                        if (nextTile.isDoor && nextTile.Unlocked)
                        {
                            nextTile.Unlocked = false;
                            waitTime += 0.5f;
                        }
                }
            } // while (stepLength > 0 && transform.localPosition != objective)
        } // if (path.Count > 0)

        if (patrolNode.nodeType == PatrolNode.Type.WALK && transform.localPosition == objective)
        {
            if (!patrol_iterator.MoveNext())
            {
                patrol_iterator.Reset();
                patrol_iterator.MoveNext();
            }
            patrolNode = patrol_iterator.Current;
            objective = new Vector3(patrolNode.Objective.x * Tile.size, patrolNode.Objective.y * Tile.size, transform.localPosition.z);
        }

        Vector3 lookDir = transform.localPosition - originalPosition;
        if (patrolNode.nodeType == PatrolNode.Type.LOOK && transform.localPosition == objective)
        {
            lookDir = patrolNode.tile.transform.localPosition - transform.localPosition;
            lookDir.z = 0;
        }

        // Turn to face the direction the guard has just moved in, or the direction or objective.
        if ((lookDir.magnitude) > 0 && lineAlpha <= 0)
        {
            float newAngle = Mathf.Sign(lookDir.y) * 90; // Straight up by default.
            if (lookDir.x != 0)
                newAngle = Mathf.Atan2(lookDir.y, lookDir.x) / Mathf.PI * 180;
            float angle = newAngle - sightSprite.transform.localRotation.eulerAngles.z;

            if (angle > 180)
                angle -= 360;
            else if (angle < -180)
                angle += 360;
            if (Mathf.Abs(angle) < turnSpeed * Time.deltaTime)
                Direction = newAngle;
            else
                Direction += Mathf.Sign(angle) * turnSpeed * Time.deltaTime;

            // If at objective, advance to next node:
            if (patrolNode.nodeType == PatrolNode.Type.LOOK && transform.localPosition == objective
                && Mathf.Abs(Direction - newAngle) < 0.01f && waitTime <= 0)
            {
                if (!patrol_iterator.MoveNext())
                {
                    patrol_iterator.Reset();
                    patrol_iterator.MoveNext();
                }
                waitTime = 0.5f;
            }
        }

    } // void Move()

    public override void Reset()
    {
        base.Reset();
        path_iterator = null;
        patrol_iterator = null;
        waitTime = 0.5f;
    }

    // Change the guard's route to stay put.
    public void ClearPatrol()
    {
        patrolNodes.Clear();
        patrolNodes.Add(new PatrolNode(Level.instance.GetTile(x, y), PatrolNode.Type.WALK));
        path.Clear();
        patrol_iterator = null;
        path_iterator = null;
    }

    // Rebuild the guard's route to account for specified nodes e.g. after adding a new node.
    // This is done using the A- star search algorithm to find a route from node to node.
    // Pretty high cost due to the search algorithm, but we can afford this as we issue this instruction from the player in edit mode.
    public void RebuildRoute()
    {
        if (patrolNodes.Count > 0)
        {
            path.Clear();
            Tile start = patrolNodes[0].tile;
            foreach (PatrolNode node in patrolNodes)
            {
                if (node.tile == start) continue;

                // Walk nodes put the guard at that tile. One that no route reaches adds no steps,
                // and the guard takes it where it stands, as with a look node.
                if (node.nodeType == PatrolNode.Type.WALK)
                {
                    List<Tile> leg = ExtendPath(start, node.tile);
                    node.objective = leg == null ? start : null;
                    if (leg != null)
                    {
                        path.AddRange(leg);
                        start = node.tile;
                    }
                }
                // Look nodes put the guard as close as possible to the node while looking at it.
                else if (node.nodeType == PatrolNode.Type.LOOK)
                {
                    List<Tile> extension = ClosestToLookAt(start, node.tile);
                    path.AddRange(extension);
                    if (extension.Count > 0)
                        start = extension[extension.Count - 1];
                    node.objective = start;
                }
            }
            // At the end, pathfind back to the starting node.
            path.AddRange(ExtendPath(start, patrolNodes[0].tile));
        }
    }

    // Add a node we want the guard to walk over.
    public void AddWalkingNode(Tile t)
    {
        if (patrolNodes.Exists(x=>x.tile == t)) // No duplicates.
            return;
        if (patrolNodes.Count == 0)
            patrolNodes.Add(new PatrolNode(origin, PatrolNode.Type.WALK));
        
        patrolNodes.Add(new PatrolNode(t, PatrolNode.Type.WALK));
        RebuildRoute();
    }

    // Add a node we want the guard to look at.
    public void AddLookingNode(Tile t)
    {
        if (patrolNodes.Exists(x => x.tile == t))
            return;
        if (patrolNodes.Count == 0)
            patrolNodes.Add(new PatrolNode(origin, PatrolNode.Type.WALK));

        patrolNodes.Add(new PatrolNode(t, PatrolNode.Type.LOOK));
        RebuildRoute();
    }

    // Find the tile closest to where we currently are that allows us to see the tile we want to view.
    protected List<Tile> ClosestToLookAt(Tile start, Tile view)
    {
        List<Tile> closest = new List<Tile>();
        // If we already have a LoS, don't both pathfinding anywhere.
        if (CanSeeLocation(view, start, ignoreAngle:true))
            return closest;
        for (int x = 0; x < Level.instance.width; x++)
            for (int y = 0; y < Level.instance.height; y++)
            {
                Tile t = Level.instance.GetTile(x, y);
                // We don't need to pathfind if this IS the start tile.
                if (t == start || !t.passable || !CanSeeLocation(view, t, ignoreAngle:true))
                    continue;
                List<Tile> path = ExtendPath(start, t);
                if (path != null)
                {
                    // We found a view from a tile we can reach. If it's closer than the closest, it's our new closest.
                    if (closest.Count == 0 || path.Count < closest.Count)
                        closest = path;
                } // if(path !=null)
            } // for(int y < Level.instance.height)
        return closest;
    }

    // Calculate a route from a start position to an end position.
    // Uses the A* search algorithm.
    protected List<Tile> ExtendPath(Tile start, Tile goal)
    {
        if (start == goal)
            return new List<Tile>();
        
        List<Tile> closedSet = new List<Tile>();
        List<Tile> openSet = new List<Tile>();
        openSet.Add(start);

        Dictionary<Tile, Tile> cameFrom = new Dictionary<Tile, Tile>();
        Dictionary<Tile, int> gScore = new Dictionary<Tile, int>();
        Dictionary<Tile, int> fScore = new Dictionary<Tile, int>();

        gScore[start] = 0;
        fScore[start] = start - goal;
        while (openSet.Count > 0)
        {
            Tile current = null;
            foreach (Tile t in openSet)
            {
                if (current == null || fScore[t] < fScore[current])
                    current = t;
            }

            if (current == goal)
                return ReconstructPath(cameFrom, goal);

            openSet.Remove(current);
            closedSet.Add(current);

            List<Tile> available_tiles = available(current);
            foreach (Tile t in available_tiles)
            {
                if (closedSet.Contains(t))
                    continue;
                int cost_g = gScore[current] + (current - t);
                if (!openSet.Contains(t) || cost_g < gScore[t])
                {
                    cameFrom[t] = current;
                    gScore[t] = cost_g;
                    fScore[t] = gScore[t] + (t - goal);
                    if (!openSet.Contains(t))
                        openSet.Add(t);
                }
            } // foreach(Node n in available nodes)
        } // while(openSet.Count > 0)

        return null;
    }
    // Once A* has found an end point, we need to reconstruct our path step by step back to the start to figure out what route we took.
    protected List<Tile> ReconstructPath(Dictionary<Tile, Tile> came_from, Tile current_node)
    { 
        if (came_from.ContainsKey(current_node))
        {
            List<Tile> path = ReconstructPath(came_from, came_from[current_node]);
            path.Add(current_node);
            return path;
        }
        else
        {
            List<Tile> path = new List<Tile>();
            path.Add(current_node);
            return path;
        }
    }
    // Which nodes can I walk to from the current position?
    protected List<Tile> available(Tile p)
    {
        List<Tile> result = new List<Tile>();
        Level l = Level.instance;
        if (p.x > 0 && l.GetTile(p.x - 1, p.y).passable)
            result.Add(l.GetTile(p.x - 1, p.y));
        if (p.y > 0 && l.GetTile(p.x, p.y - 1).passable)
            result.Add(l.GetTile(p.x, p.y - 1));
        if (p.x < l.width - 1 && l.GetTile(p.x + 1, p.y).passable)
            result.Add(l.GetTile(p.x + 1, p.y));
        if (p.y < l.height - 1 && l.GetTile(p.x, p.y + 1).passable)
            result.Add(l.GetTile(p.x, p.y + 1));
        return result;
    }

    // This class is used to track the guard, what they need to do for each node, etc..
    // We need to keep track of which tiles the player specifies things for (walks to or looks at)
    // but also where the guard can move/look.
    public class PatrolNode
    {
       public enum Type { LOOK = 0, WALK = 1, };
       public Type nodeType;  // LOOK = 0, WALK = 1     
       public Tile tile;      //The tile the user decided to walk to or look at
       public Tile objective; //The tile the guard stands on to look at a look node

        public PatrolNode(Tile tile, Type nodeType = Type.WALK)
        {
            this.tile = tile;
            this.nodeType = nodeType;
            objective = null; // Don't focus on a specific part of the tile until we've rebuilt the path.
        }

        public int x
        {
            get { return tile.x; }
        }

        public int y
        {
            get { return tile.y; }
        }

        public Tile Objective
        {
            get { return objective ? objective : tile; }
        }
    }
}
