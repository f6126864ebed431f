/// <summary>
/// Win objective: match GoalMatches tiles of the kind myType names. Serialized as
/// &lt;MatchQuantityObjective&gt;&lt;myType&gt;..&lt;/myType&gt;&lt;GoalMatches&gt;N&lt;/GoalMatches&gt;&lt;/MatchQuantityObjective&gt;.
/// </summary>
public class MatchQuantityObjective : Objective
{
	public int GoalMatches;
	private int _matched;

	public static MatchQuantityObjective Deserialize(string serializedData)
	{
		return Read<MatchQuantityObjective>(serializedData);
	}

	public override string IconName
	{
		get
		{
			switch (myType)
			{
				case ObjectiveType.SavageMatches:	return MatchItem.matchSprites[1];
				case ObjectiveType.HeavyMatches:	return MatchItem.matchSprites[2];
				case ObjectiveType.HealthMatches:	return MatchItem.matchSprites[5];
				case ObjectiveType.NuclearMatches:	return MatchItem.matchSprites[6];
			}
			return MatchItem.matchSprites[0];
		}
	}
	public override string ProgressText { get { return System.Math.Min(_matched, GoalMatches) + "/" + GoalMatches; } }

	public override bool CheckTriggered()
	{
		return _matched >= GoalMatches;
	}

	// The match that reaches the goal asks ObjectiveMgr whether the level is won.
	public void AddMatch(int numTiles)
	{
		bool wasDone = CheckTriggered();
		_matched += numTiles;
		if (!wasDone && CheckTriggered())
			ObjectiveMgr.Inst.CheckWinLevel();
	}

	public override int GetNumVictoryBlastTiles()
	{
		return Per(_matched - GoalMatches, GameSystem.Inst.CeremonyTilesToBlasts);
	}
}
