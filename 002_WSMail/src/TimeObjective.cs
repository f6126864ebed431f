/// <summary>
/// The limit of a Timed level (ObjectiveMgr counts the time against GameMgr.ParTime). Running out of
/// time fails the level once: FailLevel ends it, and a continue starts it again.
/// </summary>
public class TimeObjective : Objective
{
	public TimeObjective(int parTime)
	{
		myType = ObjectiveType.MaxTime;
	}

	// The Extra Time boost adds its seconds as the level starts.
	public override void Initialize()
	{
		base.Initialize();
		if (GameMgr.Inst.IsPowerupActive(Defines.InventoryItem.ExtraTime))
			ObjectiveMgr.Inst.AddTimeBonus(PlayerProfile.Inst.TimeBoostQuantity);
	}

	public override string IconName { get { return "icon_time_flat"; } }
	public override string ProgressText { get { return ObjectiveMgr.Inst.GetTimeString(); } }

	public override bool CheckTriggered()
	{
		return ObjectiveMgr.Inst.GetRemainingTime() <= 0;
	}

	public void UpdateTimer()
	{
		if (!GameMgr.Inst.LevelEnd && CheckTriggered())
			ObjectiveMgr.Inst.FailLevel(Defines.LevelResultEnum.NoTime);
	}

	public void Pulse()
	{
		if (_display) _display.Pulse();
	}

	public override int GetFinalBonusScore()
	{
		return (int)ObjectiveMgr.Inst.GetRemainingTime() * GameMgr.Inst.Level.ScoreBonusPerSecond;
	}

	public override int GetNumVictoryBlastTiles()
	{
		return Per((int)ObjectiveMgr.Inst.GetRemainingTime(), GameSystem.Inst.CeremonySecondsToBlasts);
	}
}
