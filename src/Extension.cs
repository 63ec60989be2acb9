/*
 * ForEach for any IEnumerable, calling the action on each item in order.
 */
using System;
using System.Collections.Generic;

internal static class Extension
{
	public static void ForEach<T>(this IEnumerable<T> ie, Action<T> action)
	{
		foreach (var i in ie)
		{
			action(i);
		}
	}
}
