/*
 * In-place Fisher–Yates shuffle using Unity's Random.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Extensions {
	public static class MyExtensions {
		public static void Shuffle<T>(this List<T> list) {
			int n = list.Count;
			while (n > 1) {
				n--;
				// Unity's integer Range excludes its maximum, so k falls in 0..n.
				int k = Random.Range(0, n + 1);
				T value = list[k];
				list[k] = list[n];
				list[n] = value;
			}
		}
	}
}
