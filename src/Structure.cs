/*
 * Base class for placed defences that are not guards: the terminal and security cameras. Level
 * calls Init once a structure is placed and wired up, and Deinit just before it is removed.
 */
using UnityEngine;

public abstract class Structure : Defence {
	public virtual void Init() {}

	public virtual void Deinit() {}
}
