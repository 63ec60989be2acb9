/*
 * Spawns and tracks intruders for one timed stage. SetStage must run first: it reads the spawn
 * interval, vent permission and duration from JSON, caches the entrances and resets the danger
 * map. While the level is unpaused, Update counts down the stage and spawns at random intervals;
 * once the timer reaches zero and no intruders remain, it calls Level.TimeUp. Intruders are
 * pooled, reactivated by getIntruder and deactivated by returnIntruder after escaping or being
 * caught. Intruders report back through Capture, Escape and IntruderCaught.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class Mastermind : MonoBehaviour {
	[SerializeField] private Intruder intruderPrefab;

	private List<Intruder> activeAgents;
	private Stack<Intruder> pool;
	private Level.Entrance[] entrances;

	/// <summary>
	/// Each catch adds 10 at the tile where the intruder was caught; SetStage reallocates it.
	/// </summary>
	private int[,] dangerMap;

	private float nextSpawn;
	private float spawnTime = 1;

	private bool vents = false;
	private float stageTimer = 0;

	public List<Intruder> ActiveAgents {
		get {
			// Returns a copy, so callers can iterate it while intruders are returned to the pool.
			return new List<Intruder>(activeAgents);
		}
		}

    public float StageTimer
    {
        get
        {
            return stageTimer;
        }
        private set
        {
            stageTimer = value;
        }
    }

	// Use this for initialization
	void Start () {
		activeAgents = new List<Intruder>();
		pool = new Stack<Intruder>();

		dangerMap = new int[Level.instance.width, Level.instance.height];
	}
	
	// Update is called once per frame
	void Update () {
		if(Level.instance.Paused){
			return;
		}
		if(stageTimer > 0){
			nextSpawn -= Time.deltaTime;
			stageTimer -= Time.deltaTime;
			if (stageTimer < 0) {
				stageTimer = 0;
			}
			if(nextSpawn <= 0){
				// The next delay is between 0.5 and 1.5 times spawnTime; for example, spawnTime 2
				// gives 1 to 3 seconds.
				nextSpawn = Random.value * spawnTime + spawnTime/2;
				SpawnIntruder();
			}
		} else if(activeAgents.Count == 0){
			Level.instance.TimeUp();
		}
	}

	private void SpawnIntruder(){
		Valuable target = pickTarget();

		// With no valuables left, or no entrance the stage allows, nothing spawns, but the stage
		// timer keeps running.
		if(target != null && System.Array.Exists(entrances, e => vents || e.type != "vent")){
			Intruder intruder = getIntruder();
			Level.Entrance ent = null;
			// Redraws random entrances until a usable one is found; vents are rejected unless the
			// stage enables them.
			while(ent == null){
				ent = entrances[Random.Range(0, entrances.Length)];
				if(!vents && ent.type == "vent"){
					ent = null;
				}
			}
			intruder.transform.localPosition = ent.tile.transform.localPosition;
			intruder.Init(target, this);
		}
	}

	/// <summary>
	/// Draws an integer below the total worth and subtracts each worth in turn, returning the first
	/// valuable that takes it below zero. It returns null only when the list is empty or worth
	/// nothing.
	/// </summary>
	private Valuable pickTarget(){
		List<Valuable> valuables = Level.instance.GetValuables();

		int worth = 0;
		foreach(Valuable v in valuables){
			worth += v.worth;
		}

		int randNum = Random.Range(0, worth);
		Valuable retVal = null;
		foreach(Valuable v in valuables){
			randNum -= v.worth;
			if(randNum < 0){
				retVal = v;
				break;
			}
		}

		return retVal;
	}

	//-----------------------------
	//CACHE MANAGEMENT
	//-----------------------------
	
	private Intruder getIntruder(){
		Intruder retVal;
		if(pool.Count > 0){
			retVal = pool.Pop();
		} else {
			retVal = (Intruder) Instantiate(intruderPrefab);
			retVal.transform.parent = transform;
		}
		retVal.gameObject.SetActive(true);
		activeAgents.Add(retVal);
		return retVal;
	}
	
	private void returnIntruder(Intruder intruder){
		intruder.gameObject.SetActive(false);
		activeAgents.Remove(intruder);
		pool.Push(intruder);
	}

	public void SetStage(JSONNode stage){
		nextSpawn = 0;

		entrances = Level.instance.GetEntrances().ToArray();
		spawnTime = stage["spawn_timer"].AsFloat;
		vents = stage["vents"].AsBool;
		stageTimer = stage["time"].AsFloat;
		dangerMap = new int[Level.instance.width, Level.instance.height];
	}
	
	/// <summary>
	/// Other intruders heading for the same loot switch to a new target, or run when none remain.
	/// </summary>
	public void Capture(Intruder intruder, Valuable loot){
		Level.instance.ValuableCaptured(intruder, loot);
		intruder.GiveLoot(loot);
		foreach(Intruder i in activeAgents){
			if(i.target == loot && i != intruder){
				Valuable target = pickTarget();
				if(target != null){
					i.Init(target, this);
				} else {
					i.Run();
				}
			}
		}
	}

	public void Escape(Intruder intruder){
		if(intruder.loot != null){
			Level.instance.ValuableStolen(intruder.loot);
			intruder.loot = null;
		}
		returnIntruder(intruder);
	}

	public void IntruderCaught(Intruder intruder, Guard guard){
		if(intruder.loot != null){
			Level.instance.ValuableReturned(intruder.loot);
			intruder.loot = null;
		}
		dangerMap[intruder.x, intruder.y] += 10;
		returnIntruder(intruder);
	}

	public List<Tile> CreateExitList(Intruder i){
		return Level.instance.GetExits();
	}

	public float GetCost(int x, int y){
		Tile t = Level.instance.SafeGetTile(x, y);
		// Unlocked tiles cost nothing, whatever their own Cost.
		if(t.Unlocked){
			return 0;
		}
		return t.Cost;
	}

	public int GetDanger(int x, int y){
		return dangerMap[x,y];
	}
}
