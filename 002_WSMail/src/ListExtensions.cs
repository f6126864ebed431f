/*
 * Picks a random element; an empty list makes the index throw.
 */
using UnityEngine;
using System.Collections.Generic;

public static class ListExtensions
{
	public static T PickRandom<T>(this List<T> list)
	{
		return list[Random.Range(0, list.Count)];
	}
}
