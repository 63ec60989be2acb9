/*
 * Singleton kept across scene loads that opens MainMenu on start.
 */
using UnityEngine;

public class Game : MonoBehaviour {
	public static Game instance;
	
	void Awake () {
		instance = this;
	}

	void Start() {
		DontDestroyOnLoad (this);
		Application.LoadLevel ("MainMenu");
	}
}
