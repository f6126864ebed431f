using System.Collections.Generic;
using LitJson;

/// <summary>
/// Best score per level (or challenge leaderboard) and the gates the player has unlocked.
/// </summary>
[System.Serializable]
public class ScoreData
{
	public Dictionary<string, int> LevelScores = new Dictionary<string, int>();
	public List<string> UnlockedGates = new List<string>();

	public void LoadFromJson(JsonData data)
	{
		LevelScores = new Dictionary<string, int>();
		UnlockedGates = new List<string>();
		if (data == null)
			return;
		JsonData scores = data.GetData("LevelScores");
		if (scores != null)
		{
			foreach (string level in scores.Keys)
				LevelScores[level] = scores.GetInt(level);
		}
		foreach (JsonData gate in data.GetList("UnlockedGates"))
			UnlockedGates.Add((string)gate);
	}

	/// <summary>
	/// Repairs what bad data can leave behind: negative scores become 0 and duplicate gates go.
	/// </summary>
	public void RefreshLevelData()
	{
		foreach (string level in new List<string>(LevelScores.Keys))
		{
			if (LevelScores[level] < 0)
				LevelScores[level] = 0;
		}
		UnlockedGates = new List<string>(new HashSet<string>(UnlockedGates));
	}

	/// <summary>
	/// The highest-numbered "LEVELnnn" with a score, or "" when none is beaten.
	/// </summary>
	public string GetPreviousLevelName()
	{
		string previous = string.Empty;
		int best = -1, number;
		foreach (KeyValuePair<string, int> score in LevelScores)
		{
			if (score.Value > 0 && score.Key.StartsWith("LEVEL") && int.TryParse(score.Key.Substring(5), out number) && number > best)
			{
				best = number;
				previous = score.Key;
			}
		}
		return previous;
	}
}
