/// <summary>
/// Win objective: reach GoalScore points. Serialized as
/// &lt;MinScoreObjective&gt;&lt;myType&gt;MinScore&lt;/myType&gt;&lt;GoalScore&gt;N&lt;/GoalScore&gt;&lt;/MinScoreObjective&gt;.
/// </summary>
public class MinScoreObjective : Objective
{
	public int GoalScore;

	public static MinScoreObjective Deserialize(string serializedData)
	{
		return Read<MinScoreObjective>(serializedData);
	}

	public override string IconName { get { return "icon_target"; } }
	public override string ProgressText { get { return System.Math.Min(GameMgr.Inst.LevelScore, GoalScore) + "/" + GoalScore; } }

	public override bool CheckTriggered()
	{
		return GameMgr.Inst.LevelScore >= GoalScore;
	}

	// Called on every score change; reaching the goal asks ObjectiveMgr whether the level is won.
	public void UpdateScore()
	{
		if (CheckTriggered())
			ObjectiveMgr.Inst.CheckWinLevel();
	}
}
