/*
 * Looks up serialized prefabs by exact runtime type, so subclasses of T do not match. A missing
 * type logs an error and yields null. The CreateEntity overloads chain: instantiate, then set the
 * parent, then set the local position.
 */
using UnityEngine;

public class EntityFactory : MonoBehaviour {
	public static EntityFactory instance;

	[SerializeField]
	private MonoBehaviour[] prefabs;

	void Awake() {
		instance = this;
	}

	public T GetPrefab<T>() where T : MonoBehaviour {
		foreach (MonoBehaviour mb in prefabs) {
			if (mb.GetType() == typeof(T)) {
				return (T)mb;
			}
		}
		Debug.LogError ("Coouldn't find " + typeof(T) + " in prefab list");
		return null;
	}

	// get a prefab's cost
	public int GetCost<T>() where T : Defence {
		// Reads the cost from the prefab itself, so nothing is instantiated.
		return this.GetPrefab<T>().cost;
	}

	public T CreateEntity<T>() where T : MonoBehaviour {
		return (T)Instantiate (GetPrefab<T> ());
	}

	public T CreateEntity<T>(Transform parent) where T : MonoBehaviour {
		T entity = CreateEntity<T> ();
		entity.transform.parent = parent;

		return entity;
	}

	public T CreateEntity<T>(Transform parent, Tile t) where T : MonoBehaviour {
		return CreateEntity<T>(parent, t.transform.localPosition);
	}

	public T CreateEntity<T>(Transform parent, Vector3 position) where T : MonoBehaviour {
		T entity = CreateEntity<T> (parent);
		entity.transform.localPosition = position;

		return entity;
	}
}
