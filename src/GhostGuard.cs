/*
 * Guard subclass that replays another guard's route. It starts hidden. CopyGuard takes the guard's
 * position, path, patrol nodes, speed and turn speed, and Update then runs Move each frame.
 */
using UnityEngine;

// Due to guard's path iterator, we need a special type of guard
// to record old path data.
public class GhostGuard : Guard {

	void Start() {
		gameObject.SetActive (false);
	}

	void Update() {
		Move ();
	}

	public void CopyGuard(Guard g) {
		// A null guard or a path of one node or fewer hides the ghost.
		if (g != null && g.Path.Count > 1) {
			gameObject.SetActive (true);
			transform.localPosition = g.transform.localPosition;
			path = g.Path;
			patrolNodes = g.PatrolNodes;
			speed = g.speed;
			turnSpeed = g.turnSpeed;
			
			// Cleared so no iterator from an earlier copy carries over.
			path_iterator = null;
			patrol_iterator = null;
		} else {
			gameObject.SetActive(false);
		}
	}
}
