using UnityEngine;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// A level goal (win objective) or limit (limit objective), made by ObjectiveMgr from the level
/// type or read from a LevelDef.ObjectiveElement's serialized XML. Each gets a HUD bar in
/// Initialize; the end-of-level ceremony turns what it has left over into blasts and bonus score.
/// </summary>
public abstract class Objective
{
	public enum ObjectiveType { MinScore, QuickMatches, SavageMatches, HeavyMatches, HealthMatches, NuclearMatches, RubbleDrops, ExplosiveDrops, SpikyDrops, ReinforcedTiles, FireDrops, MaxMoves, MaxTime }

	public ObjectiveType myType;

	protected ObjectiveDisplayHUD _display;
	private int _bonusGiven;

	public abstract string IconName { get; }
	// What the HUD bar and the goal overlay (pause, continue) show.
	public abstract string ProgressText { get; }

	public abstract bool CheckTriggered();

	public virtual void Initialize()
	{
		_display = GameSystem.Inst.Hud.CreateMiniObjectiveDisplay();
		_display.BindTo(this);
	}

	public virtual void ResetParameters()
	{
		_bonusGiven = 0;
	}

	public virtual int GetFinalBonusScore() { return 0; }

	public virtual int GetNumVictoryBlastTiles() { return 0; }

	/// <summary>
	/// Takes one of the victory blasts; false once all are taken.
	/// </summary>
	public bool AddBonusIncrement()
	{
		if (_bonusGiven >= GetNumVictoryBlastTiles())
			return false;
		_bonusGiven++;
		return true;
	}

	// World position the victory blasts fly from: the objective's HUD bar.
	public Vector3 GetBlastTilePos()
	{
		return _display ? _display.transform.position : GameSystem.Inst.effectArea.position;
	}

	protected static T Read<T>(string serializedData)
	{
		XmlReaderSettings settings = new XmlReaderSettings();
		settings.XmlResolver = null;
		return (T)new XmlSerializer(typeof(T)).Deserialize(XmlReader.Create(new StringReader(serializedData), settings));
	}

	protected static int Per(int amount, int unit)
	{
		return Mathf.Max(amount, 0) / Mathf.Max(unit, 1);
	}
}
