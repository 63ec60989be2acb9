/*
 * Shows a guard's planned route with pooled sprites: a node marker on each walking node, a
 * direction arrow from each path tile toward the next, and a sight marker on each looking node. A
 * ghost copy of the guard is shown with them. SetPath clears the previous markers first, and
 * ClearPath disables every sprite in use and pushes it back on a stack for reuse.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PathingGrid : MonoBehaviour {

	[SerializeField] private Sprite nodeSprite;
	[SerializeField] private Sprite sightSprite;
	[SerializeField] private GhostGuard ghostGuard;
	private List<SpriteRenderer> inUse;
	private Stack<SpriteRenderer> pool;

	void Awake(){
		inUse = new List<SpriteRenderer>();
		pool = new Stack<SpriteRenderer>();
	}

	/// <summary>
	/// Reuses a pooled renderer when one is available and otherwise creates a child object; either
	/// way it is enabled and tracked in inUse until the next ClearPath.
	/// </summary>
	private SpriteRenderer getSprite(Sprite tex){
		SpriteRenderer retVal;
		if(pool.Count > 0){
			retVal = pool.Pop();
		} else {
			GameObject retSprite = new GameObject("Path Sprite");
			retSprite.transform.parent = transform;
			retVal = retSprite.AddComponent<SpriteRenderer>();
		}
		retVal.enabled = true;
		retVal.sprite = tex;
		inUse.Add(retVal);
		return retVal;
	}
	
	public void ClearPath(){
		foreach(SpriteRenderer sprite in inUse){
			sprite.enabled = false;
			pool.Push(sprite);
		}
		inUse.Clear();
		ghostGuard.CopyGuard(null);
	}

	public void SetPath(Guard g){
		if(g != null){
			List<Tile> p = g.Path;
			List<Tile> walk = g.WalkNodes;
			List<Tile> look = g.LookNodes;

			if(p != null || walk != null || look != null){
				ClearPath();
			}

			// prev starts at the last path tile, so the first arrow leads from the end back to the
			// start and closes the loop.
			Tile prev = null;
			if(p.Count > 0){
				prev = p[p.Count-1];
			}
			
			foreach(Tile t in p){
				if(walk != null && walk.Contains(t)){
					SpriteRenderer tempRend = getSprite(nodeSprite);
					tempRend.transform.localPosition = t.transform.localPosition;
				}
				
				string cornerSpriteName = "Art/path_";
				if(t.x < prev.x){
					cornerSpriteName += "left";
				} else if(t.x > prev.x){
					cornerSpriteName += "right";
				} else if(t.y < prev.y){
					cornerSpriteName += "down";
				} else if(t.y > prev.y){
					cornerSpriteName += "up";
				}
				
				// Each arrow is placed on prev and points toward t; its sprite is loaded from
				// Resources by name for every tile.
				SpriteRenderer arrowRend = getSprite(Resources.Load<Sprite>(cornerSpriteName));
				arrowRend.transform.localPosition = prev.transform.localPosition;
				
				prev = t;
			}
			
			foreach(Tile t in look){
				SpriteRenderer tempRend = getSprite(sightSprite);
				tempRend.transform.localPosition = t.transform.localPosition;
			}

			ghostGuard.CopyGuard(g);
		} else {
			ClearPath();
		}
	}
}
