/*
 * Draws the minimap after its camera renders, using immediate-mode GL. The map is a square at the
 * bottom-left of the screen with one half-transparent quad per tile, a white frame, and a yellow
 * rectangle marking the region this camera shows. SizeOnScreen, a sixth of the larger screen
 * dimension in pixels, is also read by LevelUIManager to tell when a click lands on the map.
 */
using UnityEngine;

public class Minimap : MonoBehaviour {

	public static float SizeOnScreen{
		get {
		return Mathf.Max(Screen.width, Screen.height)/6f;
		}
	}
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnPostRender(){
		GL.PushMatrix();
		// A material is built from inline shader text on every render, and destroyed once drawn;
		// it draws vertex colours with alpha blending and no depth writes or culling.
		Material lineMaterial = new Material( "Shader \"Lines/Colored Blended\" {" + 
		                                     "SubShader { Pass {" + 
		                                     "    Blend SrcAlpha OneMinusSrcAlpha" +
		                                     "    ZWrite Off Cull Off Fog { Mode Off }" +
		                                     "    BindChannels {" + 
		                                     "      Bind \"vertex\", vertex Bind \"color\", color }}} }" );
		lineMaterial.hideFlags = HideFlags.HideAndDontSave;
		lineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
		lineMaterial.SetPass( 0 );
		Vector3 screenPos = Vector3.zero;
		// Converting the top of the square to world space gives the minimap's height in world
		// units, screenSize.
		screenPos.y += SizeOnScreen;
		screenPos = camera.ScreenToWorldPoint(screenPos);

		Vector3 screenOrigin = camera.ScreenToWorldPoint(Vector3.zero);
		screenOrigin.z = 0;
		float screenSize = screenPos.y - screenOrigin.y;

		Vector3 screenTopRight =
			new Vector3(Screen.width, Screen.height, 0);
		screenTopRight = camera.ScreenToWorldPoint(screenTopRight);

		// Later vertices are placed relative to the world point at the screen's bottom-left
		// corner.
		GL.MultMatrix(Matrix4x4.TRS(screenOrigin, transform.localRotation, transform.localScale));

		// Scales world distances so the longer map side fills the square. Example: a 20x10 level
		// with screenSize 3.2 gives 3.2 / (20 * 0.64) = 0.25.
		float canvasScale = screenSize/(Mathf.Max(Level.instance.width, Level.instance.height) * Tile.size);



		GL.Begin( GL.QUADS );
		for(int x = 0; x < Level.instance.width; x++){
			for(int y = 0; y < Level.instance.height; y++){
				Color c = new Color(0, 0, 0, 0.5f);
				Tile t = Level.instance.GetTile(x, y);

				Defence d = null;
				// Every defence and intruder is scanned once per tile, so the work grows with
				// tiles times objects.
				foreach(Defence def in Level.instance.GetListOfDefence()){
					if(def.x == t.x && def.y == t.y){
						d = def;
						break;
					}
				}

				Intruder i = null;
				foreach(Intruder inter in Level.instance.GetListOfIntruders()){
					if(inter.x == t.x && inter.y == t.y){
						i = inter;
						break;
					}
				}

				// The priority is intruder red, then defence green, then valuable yellow, then the
				// fixed colour for impassable tiles, then the default translucent black.
				if(i != null){
					c = Color.red;
				} else if(d != null){
					c = Color.green;
				} else if(t.valuable != null){
					c = Color.yellow;
				} else if(!t.passable){
					c = new Color(111/255f, 43/255f, 175/255f);
				}

				c.a = 0.5f;
				
				Vector2 bottomLeft = new Vector2(x*Tile.size*canvasScale, y*Tile.size*canvasScale);
				Vector2 topRight = new Vector2((x+1)*Tile.size*canvasScale, (y+1)*Tile.size*canvasScale);

				GL.Color(c);
				GL.Vertex3(bottomLeft.x, bottomLeft.y, 0);
				GL.Vertex3(topRight.x, bottomLeft.y, 0);
				GL.Vertex3(topRight.x, topRight.y, 0);
				GL.Vertex3(bottomLeft.x, topRight.y, 0);
			}
		}
		GL.End();
		GL.Begin (GL.LINES);
		GL.Color(Color.white);
		GL.Vertex3(0, 0, 0);
		GL.Vertex3(screenSize, 0, 0);
		GL.Vertex3(screenSize, 0, 0);
		GL.Vertex3(screenSize, screenSize, 0);
		GL.Vertex3(screenSize, screenSize, 0);
		GL.Vertex3(0, screenSize, 0);
		GL.Vertex3(0, screenSize, 0);
		GL.Vertex3(0, 0, 0);
		
		// The camera's world corners are scaled into minimap units and clipped to the square, so
		// the yellow box never leaves the frame.
		screenOrigin *= canvasScale;
		screenOrigin.x = Mathf.Max(0, screenOrigin.x);
		screenOrigin.y = Mathf.Max(0, screenOrigin.y);
		
		screenTopRight *= canvasScale;
		screenTopRight.x = Mathf.Min(screenSize, screenTopRight.x);
		screenTopRight.y = Mathf.Min(screenSize, screenTopRight.y);
		GL.Color(Color.yellow);
		GL.Vertex3(screenOrigin.x, screenOrigin.y, 0);
		GL.Vertex3(screenTopRight.x, screenOrigin.y, 0);
		GL.Vertex3(screenTopRight.x, screenOrigin.y, 0);
		GL.Vertex3(screenTopRight.x, screenTopRight.y, 0);
		GL.Vertex3(screenTopRight.x, screenTopRight.y, 0);
		GL.Vertex3(screenOrigin.x, screenTopRight.y, 0);
		GL.Vertex3(screenOrigin.x, screenTopRight.y, 0);
		GL.Vertex3(screenOrigin.x, screenOrigin.y, 0);
		GL.End();
		GL.PopMatrix();
		Destroy(lineMaterial);
	}
}
