/// <summary>
/// The limit of a MoveLimit level (ObjectiveMgr counts the moves against GameMgr.ParMoves): it
/// fails the level when no moves remain.
/// </summary>
public class MovesObjective : Objective
{
	public MovesObjective(int parMoves)
	{
		myType = ObjectiveType.MaxMoves;
	}

	// The Extra Matches boost adds its moves as the level starts.
	public override void Initialize()
	{
		base.Initialize();
		if (GameMgr.Inst.IsPowerupActive(Defines.InventoryItem.ExtraMatches))
			ObjectiveMgr.Inst.AddMoveBonus(PlayerProfile.Inst.MatchesBoostQuantity);
	}

	public override string IconName { get { return "icon_extramoves"; } }
	public override string ProgressText { get { return ObjectiveMgr.Inst.GetMovesString(); } }

	public override bool CheckTriggered()
	{
		return ObjectiveMgr.Inst.GetRemainingMoves() <= 0;
	}

	public void SetMovesDisplay()
	{
		if (_display) _display.Pulse();
	}

	public override int GetFinalBonusScore()
	{
		return Per(ObjectiveMgr.Inst.GetRemainingMoves(), 1) * GameMgr.Inst.Level.ScoreBonusPerMove;
	}

	public override int GetNumVictoryBlastTiles()
	{
		return Per(ObjectiveMgr.Inst.GetRemainingMoves(), GameSystem.Inst.CeremonyMovesToBlasts);
	}
}
