/*
 * Plain stand-in for Unity's 2D physics (not the engine): box and circle colliders placed by
 * translation, trigger enter/exit events found each frame from overlaps, and RaycastAll along a
 * segment. Nothing moves bodies; the scripts move transforms themselves.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Collider2D : Behaviour {
		public bool isTrigger;
		public Vector2 offset;

		internal Vector2 Centre {
			get { return (Vector2)transform.position + offset; }
		}

		internal bool Live {
			get { return Engine.Runs(this); }
		}
	}

	public class BoxCollider2D : Collider2D {
		public Vector2 size = new Vector2(1, 1);
	}

	public class CircleCollider2D : Collider2D {
		public float radius = 0.5f;
	}

	public struct RaycastHit2D {
		public Collider2D collider;
		public float distance;
	}

	public static class Physics2D {
		internal static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

		static List<Collider2D> cached;
		static int cachedVersion = -1;

		// The active colliders, found again only after objects were added, shown, hidden or destroyed.
		static List<Collider2D> Colliders() {
			if (cachedVersion == Engine.version) {
				return cached;
			}
			List<Collider2D> list = new List<Collider2D>();
			foreach (GameObject go in Engine.objects) {
				foreach (Component c in go.components) {
					if (c is Collider2D col && col.Live) {
						list.Add(col);
					}
				}
			}
			cachedVersion = Engine.version;
			return cached = list;
		}

		/// <summary>Sends OnTriggerEnter2D/Exit2D for trigger pairs that began or stopped overlapping.</summary>
		internal static void Step() {
			// Pairs are found with no rigidbody at all, unlike Unity, where a trigger event needs
			// a Rigidbody2D on one side of the pair.
			List<Collider2D> all = Colliders();
			HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
			foreach (Collider2D a in all) {
				if (!a.isTrigger) {
					continue;
				}
				foreach (Collider2D b in all) {
					if (b != a && b.gameObject != a.gameObject && (!b.isTrigger || a.gameObject.order < b.gameObject.order) && Overlap(a, b)) {
						now.Add((a, b));
					}
				}
			}
			foreach ((Collider2D a, Collider2D b) in now) {
				if (!touching.Contains((a, b))) {
					Tell(a, "OnTriggerEnter2D", b);
					Tell(b, "OnTriggerEnter2D", a);
				}
			}
			foreach ((Collider2D a, Collider2D b) in touching) {
				if (!now.Contains((a, b))) {
					Tell(a, "OnTriggerExit2D", b);
					Tell(b, "OnTriggerExit2D", a);
				}
			}
			touching = now;
		}

		static void Tell(Collider2D target, string message, Collider2D other) {
			if (!target.Live) {
				return;
			}
			foreach (Component c in target.gameObject.components.ToArray()) {
				if (c is MonoBehaviour mb && Engine.Runs(mb)) {
					Engine.Send(mb, message, other);
				}
			}
		}

		static bool Overlap(Collider2D a, Collider2D b) {
			if (a is CircleCollider2D ca && b is CircleCollider2D cb) {
				return (ca.Centre - cb.Centre).magnitude < ca.radius + cb.radius;
			}
			if (a is BoxCollider2D ba && b is BoxCollider2D bb) {
				Vector2 d = ba.Centre - bb.Centre;
				return Math.Abs(d.x) < (ba.size.x + bb.size.x) / 2 && Math.Abs(d.y) < (ba.size.y + bb.size.y) / 2;
			}
			CircleCollider2D circle = a as CircleCollider2D ?? (CircleCollider2D)b;
			BoxCollider2D box = a as BoxCollider2D ?? (BoxCollider2D)b;
			Vector2 c = circle.Centre, centre = box.Centre;
			float nx = Mathf.Clamp(c.x, centre.x - box.size.x / 2, centre.x + box.size.x / 2);
			float ny = Mathf.Clamp(c.y, centre.y - box.size.y / 2, centre.y + box.size.y / 2);
			return (new Vector2(nx, ny) - c).magnitude < circle.radius;
		}

		/// <summary>Every active collider the segment from origin along direction crosses, nearest first.</summary>
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance) {
			Vector2 dir = direction.normalized;
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			foreach (Collider2D col in Colliders()) {
				float t = Enter(col, origin, dir, distance);
				if (t >= 0) {
					hits.Add(new RaycastHit2D { collider = col, distance = t });
				}
			}
			hits.Sort((p, q) => p.distance.CompareTo(q.distance));
			return hits.ToArray();
		}

		// Distance along the ray where it enters the collider, or -1 when it misses within distance.
		static float Enter(Collider2D col, Vector2 o, Vector2 d, float distance) {
			if (col is BoxCollider2D box) {
				float tmin = 0, tmax = distance;
				float[] lo = { box.Centre.x - box.size.x / 2, box.Centre.y - box.size.y / 2 };
				float[] hi = { box.Centre.x + box.size.x / 2, box.Centre.y + box.size.y / 2 };
				float[] os = { o.x, o.y }, ds = { d.x, d.y };
				for (int i = 0; i < 2; i++) {
					if (Math.Abs(ds[i]) < 1e-9f) {
						if (os[i] < lo[i] || os[i] > hi[i]) {
							return -1;
						}
					} else {
						float t1 = (lo[i] - os[i]) / ds[i], t2 = (hi[i] - os[i]) / ds[i];
						tmin = Math.Max(tmin, Math.Min(t1, t2));
						tmax = Math.Min(tmax, Math.Max(t1, t2));
					}
				}
				return tmin <= tmax ? tmin : -1;
			}
			CircleCollider2D circle = (CircleCollider2D)col;
			Vector2 m = o - circle.Centre;
			float b = m.x * d.x + m.y * d.y, c = m.x * m.x + m.y * m.y - circle.radius * circle.radius;
			if (c <= 0) {
				return 0;
			}
			float disc = b * b - c;
			if (disc < 0) {
				return -1;
			}
			float enter = -b - (float)Math.Sqrt(disc);
			return enter >= 0 && enter <= distance ? enter : -1;
		}
	}
}
