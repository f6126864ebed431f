/*
 * Exposes the current monster's stats and the player's match levels as properties. Each one reads
 * through MyData.Player.currentMonster or MyData.Player at the moment it is called, so a reload
 * that replaces MyData is seen at once and nothing is cached here. Most properties are read-only.
 * The cascade factor, the match levels and the attack, defense and nuclear levels also write back
 * into the saved player data. UpdateGameData uses these setters to copy tuning values from
 * GameSystem. A group of score getters hands out the private serialized score fields declared with
 * the tile data.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class PlayerProfile : MonoBehaviour {
	public int CurrentMonsterLevel				{ get { return MyData.Player.currentMonster.Level; } }
	public int CurrentExperience				{ get { return MyData.Player.currentMonster.Experience; } }
	public int CurrentMonsterPerks				{ get { return MyData.Player.currentMonster.PerkPoints; } }
	/// <summary>
	/// True only while at least one perk point is unspent; zero or a negative count reads as false.
	/// </summary>
	public bool HasUnspentPerks					{ get { return ( CurrentMonsterPerks > 0 ); } }
	/// <summary>
	/// UpdateGameData writes this from GameSystem when it pulls tuning values.
	/// MonsterComboSplashMultiplier reads the same saved field.
	/// </summary>
	public float CascadeValueFactor {
		get { return (float)MyData.Player.currentMonster.CascadeDamageFactor; }
		set { MyData.Player.currentMonster.CascadeDamageFactor = value; }
	}
	/// <summary>
	/// Always returns zero, the same as the expFirstWinToday constant in GameData.
	/// </summary>
	public int ExpFirstWinToday					{ get { return 0; } }
	/// <summary>
	/// The high, mid and low match levels are stored in the saved attack-level fields of the player
	/// data.
	/// </summary>
	public int HighMatchLevel {
		get { return MyData.Player.highAttackLevel; }
		set { MyData.Player.highAttackLevel = value; }
	}
	public int MidMatchLevel {
		get { return MyData.Player.midAttackLevel; }
		set { MyData.Player.midAttackLevel = value; }
	}
	public int LowMatchLevel {
		get { return MyData.Player.lowAttackLevel; }
		set { MyData.Player.lowAttackLevel = value; }
	}
	public int ShieldMatchLevel {
		get { return MyData.Player.shieldMatchLevel; }
		set { MyData.Player.shieldMatchLevel = value; }
	}
	public int NuclearMatchLevel {
		get { return MyData.Player.nuclearMatchLevel; }
		set { MyData.Player.nuclearMatchLevel = value; }
	}

	/// <summary>
	/// Read-only public access to private serialized score fields. Changing these values in the
	/// Inspector changes what callers see.
	/// </summary>
	public int AtomicActivatedScore				{ get { return AtomicBreathScore; } }
	public int MovesBonusScore					{ get { return MoveScore; } }
	public int TimeBonusScore					{ get { return TimeScore; } }
	public int ObjectiveBonusScore				{ get { return ObjectiveScore; } }
	public int HealthBonusScore					{ get { return HealthRemainingScore; } }
	public int NuclearBonusScore				{ get { return NukeRemainingScore; } }

	/// <summary>
	/// Looked up again on every use, so it always follows whichever monster the player data
	/// currently points at.
	/// </summary>
	private MonsterData CurrentMonster			{ get { return MyData.Player.currentMonster; } }
	private MonsterData.AttackUpgrade[] 
		MonsterAttackUpgrades					{ get { return MyData.Player.currentMonster.AttackUpgrades; } }
	private MonsterData.DefenseUpgrade[] 
		MonsterDefenseUpgrades					{ get { return MyData.Player.currentMonster.DefenseUpgrades; } }
	private MonsterData.NuclearUpgrade[] 
		MonsterNuclearUpgrades					{ get { return MyData.Player.currentMonster.NuclearUpgrades; } }

	/// <summary>
	/// These three dictionaries are keyed by the tile type's ToString() name, not by the enum.
	/// UpdateGameData and GetTileDropRate index them this way.
	/// </summary>
	public  Dictionary<string, int> MonsterTileDropModifiers		{ get { return MyData.Player.currentMonster.TileDropModifiers; } }
	public  Dictionary<string, int> MonsterTileDamageModifiers		{ get { return MyData.Player.currentMonster.TileDamageModifiers; } }
	public  Dictionary<string, int> MonsterPowerNodeModifiers		{ get { return MyData.Player.currentMonster.PowerNodeModifiers; } }
	public int MonsterHealingBonus				{ get { return MyData.Player.currentMonster.HealingBonus; } }
	public int MonsterNuclearBonus				{ get { return MyData.Player.currentMonster.NuclearBonus; } }
	public int MonsterOverHealPerTile			{ get { return MyData.Player.currentMonster.OverHealToNuclear; } }
	public int MonsterNukeBlockerRemoval		{ get { return MyData.Player.currentMonster.NukeBlockerRemoval; } }
	public int MonsterMaxHealth					{ get { return MyData.Player.currentMonster.GetMaxHealth(); } }
	public float MonsterBreathDamage			{ get { return MyData.Player.currentMonster.GetBreathDamage(); } }
	public int MonsterScalingBreathDamage		{ get { return MyData.Player.currentMonster.BonusBreathScalingDamage; } }
	public float MonsterBreathSplashDamage		{ get { return MyData.Player.currentMonster.GetBreathSplashDamage(); } }
	public float MonsterCriticalAttackChance	{ get { return (float)MyData.Player.currentMonster.CriticalStrikeChance; } }
	public float MonsterFrenzyMultiplier		{ get { return MyData.Player.currentMonster.GetFrenzyDamageMultiplier(); } }
	public float MonsterAttackEnrageMultiplier	{ get { return (float)MyData.Player.currentMonster.EnrageMultiplier; } }
	/// <summary>
	/// Reads the same saved cascade factor as CascadeValueFactor, under a second name.
	/// </summary>
	public float MonsterComboSplashMultiplier	{ get { return (float)MyData.Player.currentMonster.CascadeDamageFactor; } }
	public float MonsterLastStandMultiplier		{ get { return (float)MyData.Player.currentMonster.DefenseMultiplier; } }
	public float MonsterAttackStunChance		{ get { return (float)MyData.Player.currentMonster.StunChance; } }
	public int MonsterBreathRefundValue			{ get { return MyData.Player.currentMonster.NukeRefundValue; } }
	public float MonsterBreathRefundChance		{ get { return (float)MyData.Player.currentMonster.NukeRefundChance; } }
	public int MonsterBonusNukeCharges			{ get { return MyData.Player.currentMonster.BonusNukeCharges; } }
	public int MonsterStartingNukeCharges		{ get { return MyData.Player.currentMonster.StartingNukeCharges; } }
	public float CriticalHealthThreshold		{ get { return (float)MyData.Player.currentMonster.CriticalHealthLimit; } }

	/// <summary>
	/// The attack, defense and nuclear level setters write straight into the monster's saved
	/// levels. Its stats are only recomputed when something calls UpdateAllStats, as UpdateGameData
	/// does.
	/// </summary>
	public int MonsterAttackLevel {
		get { return MyData.Player.currentMonster.AttackLevel; }
		set { MyData.Player.currentMonster.AttackLevel = value; }
	}
	public int MonsterDefenseLevel {
		get { return MyData.Player.currentMonster.DefenseLevel; }
		set { MyData.Player.currentMonster.DefenseLevel = value; }
	}
	public int MonsterNuclearLevel {
		get { return MyData.Player.currentMonster.NuclearLevel; }
		set { MyData.Player.currentMonster.NuclearLevel = value; }
	}

	/// <summary>
	/// These maximums are the bounds that GetAttackUpgrade, GetDefenseUpgrade and GetNuclearUpgrade
	/// check before indexing the upgrade arrays.
	/// </summary>
	public int MonsterMaxAttackLevel			{ get { return MyData.Player.currentMonster.MaxAttackLevels; } }
	public int MonsterMaxDefenseLevel			{ get { return MyData.Player.currentMonster.MaxDefenseLevels; } }
	public int MonsterMaxNuclearLevel			{ get { return MyData.Player.currentMonster.MaxNuclearLevels; } }
}
