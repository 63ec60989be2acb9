/*
 * Builds the level select menu. Each named JSON file under Resources/Levels is parsed, a template
 * button is cloned per level with the level's name as its label, and the clones are laid out three
 * to a row before the template is hidden. BeginGame matches a clicked label back to its level,
 * stores it in Level.levelData and loads the level1 scene.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class MainMenu : MonoBehaviour
{

		[SerializeField] private string[] levelList;
		[SerializeField] private Button exampleButton;
		private JSONNode[] levelData;

		// Use this for initialization
		void Start ()
		{
				levelData = new JSONNode[levelList.Length];
				for (int i = 0; i < levelList.Length; i++) {
						TextAsset asset = Resources.Load<TextAsset> ("Levels/" + levelList [i]);
						levelData [i] = JSON.Parse (asset.ToString ());
				}

				RectTransform buttonTransform = exampleButton.GetComponent<RectTransform> ();

				// The gaps between buttons are 50 px horizontally and 20 px vertically.
				float xOffset = buttonTransform.sizeDelta.x + 50;
				float yOffset = buttonTransform.sizeDelta.y + 20;

				float posx = -xOffset;
				float posy = buttonTransform.position.y;

				foreach (JSONNode level in levelData) {
						Button temp = Instantiate (exampleButton) as Button;
						temp.GetComponentInChildren<Text> ().text = level ["name"];
						temp.transform.parent = buttonTransform.parent;
						RectTransform tempTransform = temp.GetComponent<RectTransform> ();
						// posx takes the values -xOffset, 0 and +xOffset, relative to the parent's
						// x, then wraps to a new row lower by yOffset.
						tempTransform.position = new Vector3 (posx + buttonTransform.parent.position.x, posy, 0.0f);
						if (posx >= xOffset) {
								posx = -xOffset;
								posy -= yOffset;
						} else {
								posx += xOffset;
						}
				}
				exampleButton.gameObject.SetActive (false);
		}
	
		// Update is called once per frame
		void Update ()
		{
	
		}

		public void BeginGame (Text text)
		{
				foreach (JSONNode level in levelData) {
						// The first level whose name matches the button text is loaded, so level
						// names need to be unique.
						if (level ["name"].Value == text.text) {
								Level.levelData = level;
								Application.LoadLevel ("level1");
								break;
						}
				}
		}
}
