/// <summary>
/// The limit of a Timed level. Running out of time fails the level once; a continue resets it.
/// </summary>
public class TimeObjective : Objective
{
	private int _parTime;
	private bool _timeUp;

	public TimeObjective(int parTime)
	{
		myType = ObjectiveType.MaxTime;
		_parTime = parTime;
	}

	public override string IconName { get { return "icon_time_flat"; } }
	public override string GoalText { get { return (_parTime / 60).ToString("D2") + ":" + (_parTime % 60).ToString("D2"); } }
	public override string ProgressText { get { return ObjectiveMgr.Inst.GetTimeString(); } }

	public override bool CheckTriggered()
	{
		return ObjectiveMgr.Inst.GetRemainingTime() <= 0;
	}

	public void UpdateTimer()
	{
		if (!_timeUp && !GameMgr.Inst.LevelEnd && CheckTriggered())
		{
			_timeUp = true;
			ObjectiveMgr.Inst.FailLevel(Defines.LevelResultEnum.NoTime);
		}
	}

	public void Pulse()
	{
		if (_display) _display.Pulse();
	}

	public override void ResetParameters()
	{
		base.ResetParameters();
		_timeUp = false;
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
