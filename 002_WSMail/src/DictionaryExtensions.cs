using System.Collections.Generic;

/// <summary>
/// Score sets: a level with no entry has the score 0.
/// </summary>
public static class DictionaryExtensions
{
	public static int GetScore(this Dictionary<string, int> scores, string key)
	{
		int score;
		return scores.TryGetValue(key, out score) ? score : 0;
	}

	public static void SetScore(this Dictionary<string, int> scores, string key, int score)
	{
		scores[key] = score;
	}
}
