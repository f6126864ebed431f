using UnityEngine;
using System;

///<summary>
///  This class stores details about the player
///  It is responsible for loading and saving the user's data
///</summary>
public partial class PlayerProfile : MonoBehaviour
{
	/// <summary>
	/// When false, LoadLocalProfile returns false without reading storage. SetupOnGameStart then
	/// falls through to ResetPlayerProfile and starts a fresh profile.
	/// </summary>
	public bool PerformLoadLocalProfile = true;

	private static PlayerProfile _inst;
	public static PlayerProfile Inst {
		get { return _inst; }
	}

	/// <summary>
	/// Picks the profile to use, loads it or builds a fresh one, then applies its audio volumes.
	/// </summary>
	public void SetupOnGameStart( string player_id ) {
		// Attempt to load the most recent player's profile, otherwise use the default user profile
		if ( player_id == "DefaultUser" && PlayerPrefs.HasKey( "MostRecentUser" ) ) {
			// "DefaultUser" is swapped for the last id stored by SetRecentUser, so a returning
			// player gets their own profile back.
			player_id = PlayerPrefs.GetString( "MostRecentUser" );
		}
		
		// Load the profile of this player if possible, otherwise create one for them
		if ( !LoadLocalProfile( player_id ) ) {
			ResetPlayerProfile( player_id );
		}

		// All scores that could be affected by bad data (recently added value settings)
		MyData.Scores.RefreshLevelData();

		// Volumes are applied only after loading or resetting, so they come from the profile just
		// chosen.
		AudioController.SetCategoryVolume( "Music", Inst.MusicVolume );
		AudioController.SetCategoryVolume( "SFX", Inst.SFXVolume );
	}
	
	/// <summary>
	/// _inst is set before gameData.ResetAll because ResetAll reads its defaults through
	/// PlayerProfile.Inst.
	/// </summary>
	private void Awake() {
		// We shouldn't be able to create another PlayerProfile
		_inst = this;
		
		// Don't get destroyed when switching scenes
		DontDestroyOnLoad( this );
		
		// Disable Multi-Touch. Might remove later for 2-player, but otherwise put here.
		Input.multiTouchEnabled = false;
		
		// load all game data to default settings
		gameData = new GameData();
		gameData.ResetAll();
		MyData.Player = new PlayerData();
	}

	// Reset all game data according to global and monster level values
	public void UpdateGameData( bool pullFromGameSystem ) {
		// Update pull all the data from the GameSystem just in case it has changed
		if ( pullFromGameSystem ) {
			// ResetAll restores the Inspector defaults, power node lengths included. These
			// GameSystem values then replace the base value and drop rate of all seven tile types.
			gameData.ResetAll();
			CascadeValueFactor = GameSystem.Inst.cascadeValueFactor;
			MonsterAttackLevel = GameSystem.Inst.attackLevel;
			MonsterDefenseLevel = GameSystem.Inst.defenseLevel;
			MonsterNuclearLevel = GameSystem.Inst.nuclearLevel;
			gameData.TileValueBase[Defines.TileTypes.AttackOne	] = GameSystem.Inst.attackOneBase;
			gameData.TileValueBase[Defines.TileTypes.AttackTwo	] = GameSystem.Inst.attackTwoBase;
			gameData.TileValueBase[Defines.TileTypes.AttackThree] = GameSystem.Inst.attackThreeBase;
			gameData.TileValueBase[Defines.TileTypes.AttackFour] = GameSystem.Inst.attackFourBase;
			gameData.TileValueBase[Defines.TileTypes.AttackFive] = GameSystem.Inst.attackFiveBase;
			gameData.TileValueBase[Defines.TileTypes.Defense] = GameSystem.Inst.healthMatchBase;
			gameData.TileValueBase[Defines.TileTypes.Nuclear] = GameSystem.Inst.nuclearMatchBase;
			
			gameData.TileDropRate[Defines.TileTypes.AttackOne	] = GameSystem.Inst.attackOneDropRate;
			gameData.TileDropRate[Defines.TileTypes.AttackTwo	] = GameSystem.Inst.attackTwoDropRate;
			gameData.TileDropRate[Defines.TileTypes.AttackThree] = GameSystem.Inst.attackThreeDropRate;
			gameData.TileDropRate[Defines.TileTypes.AttackFour] = GameSystem.Inst.attackFourDropRate;
			gameData.TileDropRate[Defines.TileTypes.AttackFive] = GameSystem.Inst.attackFiveDropRate;
			gameData.TileDropRate[Defines.TileTypes.Defense] = GameSystem.Inst.healthDropRate;
			gameData.TileDropRate[Defines.TileTypes.Nuclear] = GameSystem.Inst.nuclearDropRate;
		}
		else {
			// ResetAll restores the Inspector defaults instead of the GameSystem values.
			gameData.ResetAll();
		}

		// Match the monster data to these newly changed game settings
		CurrentMonster.UpdateAllStats();
		// Timed boosts are layered on after UpdateAllStats, so the modifiers read below already
		// include them.
		CurrentMonster.AddTimeBoostStats( CurrentBoosts );
		
		// Create the dictionary that defines all the attack damages
		gameData.TileValueBase[Defines.TileTypes.AttackOne	] += MonsterTileDamageModifiers[Defines.TileTypes.AttackOne.ToString()];
		// Both branches above rewrite every TileValueBase entry, so these additions land once per
		// call on top of fresh base values.
		gameData.TileValueBase[Defines.TileTypes.AttackTwo	] += MonsterTileDamageModifiers[Defines.TileTypes.AttackTwo.ToString()];
		gameData.TileValueBase[Defines.TileTypes.AttackThree] += MonsterTileDamageModifiers[Defines.TileTypes.AttackThree.ToString()];
		gameData.TileValueBase[Defines.TileTypes.AttackFour] += MonsterTileDamageModifiers[Defines.TileTypes.AttackFour.ToString()];
		gameData.TileValueBase[Defines.TileTypes.AttackFive] += MonsterTileDamageModifiers[Defines.TileTypes.AttackFive.ToString()];
		// Defense and Nuclear take flat bonuses rather than entries from the per-tile modifier
		// dictionary.
		gameData.TileValueBase[Defines.TileTypes.Defense] += MonsterHealingBonus;
		gameData.TileValueBase[Defines.TileTypes.Nuclear] += MonsterNuclearBonus;
		
		// Provide power node length using dictionary
		gameData.MatchPowerNodeLength[Defines.TileTypes.AttackOne	] += MonsterPowerNodeModifiers[Defines.TileTypes.AttackOne.ToString()];
		gameData.MatchPowerNodeLength[Defines.TileTypes.AttackTwo	] += MonsterPowerNodeModifiers[Defines.TileTypes.AttackTwo.ToString()];
		gameData.MatchPowerNodeLength[Defines.TileTypes.AttackThree] += MonsterPowerNodeModifiers[Defines.TileTypes.AttackThree.ToString()];
		gameData.MatchPowerNodeLength[Defines.TileTypes.AttackFour	] += MonsterPowerNodeModifiers[Defines.TileTypes.AttackFour.ToString()];
		gameData.MatchPowerNodeLength[Defines.TileTypes.AttackFive	] += MonsterPowerNodeModifiers[Defines.TileTypes.AttackFive.ToString()];
		gameData.MatchPowerNodeLength[Defines.TileTypes.Defense	] += MonsterPowerNodeModifiers[Defines.TileTypes.Defense.ToString()];
		gameData.MatchPowerNodeLength[Defines.TileTypes.Nuclear	] += MonsterPowerNodeModifiers[Defines.TileTypes.Nuclear.ToString()];
	}

    public bool DetermineMonsterStunEnemies() {
		return MyData.Player.currentMonster.MonsterStunEnemies();
	}

    public int DetermineMonsterNukeRefund() {
        return MyData.Player.currentMonster.GetNuclearRefund();
	}

	public float GetMonsterDefenseModifier() {
		return MyData.Player.currentMonster.GetDefenseMultiplier();
	}

	public float DetermineMonsterEnrageMultiplier() {
		return MyData.Player.currentMonster.GetEnrageMultiplier();
	}
	
	/// <summary>
	/// Frenzy counts only while active. 1 is the neutral value that GetTileValue cancels out.
	/// </summary>
	public float DetermineMonsterFrenzyMultiplier() {
		if ( MyData.Player.currentMonster.FrenzyActivated ) {
			return MyData.Player.currentMonster.GetFrenzyDamageMultiplier();
		}
		return 1;
	}
	
	public float DetermineMonsterCriticalStrikeFactor() {
		return MyData.Player.currentMonster.GetCriticalStrikeMultiplier();
	}

	public float DetermineMonsterBreathCritical() {
		return MyData.Player.currentMonster.GetMonsterBreathCritical();
	}

	/// <summary>
	/// Attack tiles combine enrage, frenzy and all-damage by adding them. Each is 1 when neutral,
	/// so subtracting 2 leaves 1. For example, 1.5, 1 and 1.2 give 1.7. Other types use their base
	/// value unscaled, and types missing from the table give 0.
	/// </summary>
	public float GetTileValue( Defines.TileTypes type ) {
		float miscMult = 1;
		switch ( type ) {
			case Defines.TileTypes.AttackOne:
			case Defines.TileTypes.AttackTwo:
			case Defines.TileTypes.AttackThree:
			case Defines.TileTypes.AttackFour:
			case Defines.TileTypes.AttackFive:
				miscMult = DetermineMonsterEnrageMultiplier() + DetermineMonsterFrenzyMultiplier() + CurrentMonster.AllDamageIncreaseMultiplier - 2;
				break;
		}
		if ( gameData.TileValueBase.ContainsKey( type ) ) {
			return miscMult * gameData.TileValueBase[type];
		}
		return 0;
	}

	/// <summary>
	/// Returns 0 unless both the base table and the monster's modifiers hold the type.
	/// </summary>
	public int GetTileDropRate( Defines.TileTypes type ) {
		if ( gameData.TileDropRate.ContainsKey( type ) && MonsterTileDropModifiers.ContainsKey( type.ToString() ) ) {
			return gameData.TileDropRate[type] + MonsterTileDropModifiers[type.ToString()];
		}
		return 0;
	}

	/// <summary>
	/// Integer division: with a node length of 100, a length of 250 gives 2 nodes.
	/// </summary>
	public int GetNumPowerNodes( int length ) {
		return ( length / GetPowerNodeLength() );
	}
	
	public event Action<bool> FrenzyChanged = delegate{};
	/// <summary>
	/// Frenzy can switch on only when the monster's frenzy multiplier exceeds 1. Listeners receive
	/// the resulting state, not the requested one.
	/// </summary>
	public void SetFrenzyActive( bool active ) {
		active = active && MyData.Player.currentMonster.GetFrenzyDamageMultiplier() > 1;
		// assign the value on the player data
		MyData.Player.currentMonster.FrenzyActivated = active;
		// now free the hounds!
		FrenzyChanged( active );
	}

	/// <summary>
	/// The AttackOne length serves every tile type. 10000 is returned when the table lacks it.
	/// </summary>
	public int GetPowerNodeLength( ) {
		if ( gameData.MatchPowerNodeLength.ContainsKey( Defines.TileTypes.AttackOne ) ) {
			return gameData.MatchPowerNodeLength[Defines.TileTypes.AttackOne];
		}
		return 10000;
	}

	// Pass in the tile primarily, but also need to match length and whether or not this is a combo tile
	public int GetTileScore( MatchItem item, int matchLength, bool combo ) {
		// Advanced effects take precedence over the cell's type and score a flat amount. Wild
		// scores nothing.
		switch ( item.advancedEffect ) {
			case Defines.AdvancedTileTypes.Explosive:	return ExplosiveScore;
			case Defines.AdvancedTileTypes.Fire:		return FireScore;
			case Defines.AdvancedTileTypes.FireSpread:	return BurningScore;
			case Defines.AdvancedTileTypes.Reinforced:	return ReinforcedScore;
			case Defines.AdvancedTileTypes.Rubble:		return RubbleScore;
			case Defines.AdvancedTileTypes.Spiky:		return SpikyScore;
			case Defines.AdvancedTileTypes.Wild:		return 0;
		}
		// After the decrement, each full 3 adds 50. A match of 4 gives 3/3 = 1, so +50, and a
		// match of 3 gives 0. Combos skip this length bonus. AttackFour and AttackFive fall
		// through to 0.
		matchLength--;
		switch ( item.cell.cellType ) {
			case Defines.TileTypes.AttackOne:	return ( combo ? AttackOneScore + AttackOneScore * item.scoreBoostFactor : AttackOneScore + (int)(( matchLength / 3 ) * 50.0f) + AttackOneScore*item.scoreBoostFactor );
			case Defines.TileTypes.AttackTwo:	return ( combo ? AttackTwoScore + AttackTwoScore * item.scoreBoostFactor : AttackTwoScore + (int)(( matchLength / 3 ) * 50.0f) + AttackTwoScore*item.scoreBoostFactor );
			case Defines.TileTypes.AttackThree:	return ( combo ? AttackThreeScore + AttackThreeScore * item.scoreBoostFactor : AttackThreeScore + (int)(( matchLength / 3 ) * 50.0f) + AttackThreeScore*item.scoreBoostFactor );
			case Defines.TileTypes.Defense:		return ( combo ? HealthScore + HealthScore * item.scoreBoostFactor : HealthScore + (int)(( matchLength / 3 ) * 50.0f) + HealthScore*item.scoreBoostFactor );
			case Defines.TileTypes.Nuclear:		return ( combo ? NuclearScore + NuclearScore * item.scoreBoostFactor : NuclearScore + (int)(( matchLength / 3 ) * 50.0f) + NuclearScore*item.scoreBoostFactor );
		}
		return 0;
	}

	/// <summary>
	/// Combo levels outside 1 to 4 score 0.
	/// </summary>
	public int GetBlastComboScore( int comboLevel ) {
		switch( comboLevel ) {
			case 1: return BlastComboOneScore;
			case 2:	return BlastComboTwoScore;
			case 3:	return BlastComboThreeScore;
			case 4:	return BlastComboFourScore;
		}
		return 0;
	}

	/// <summary>
	/// Scans thresholds from the last down, so EnemyScoreHitLimit must be ascending and
	/// EnemyHitScoreMult at least as long. Below every threshold the multiplier is 1.
	/// </summary>
	public float GetEnemyScoreMult( int numHits ) {
		for( int i = EnemyScoreHitLimit.Length-1; i >= 0; i-- ) {
			if( numHits >= EnemyScoreHitLimit[i] ) {
				return EnemyHitScoreMult[i];
			}
		}
		return 1;
	}

	public int AttackCostToUpgrade( int index ) {
		return CurrentMonster.AttackUpgradeCost( index );
	}
	
	public int DefenseCostToUpgrade( int index ) {
		return CurrentMonster.DefenseUpgradeCost( index );
	}
	
	public int NuclearCostToUpgrade( int index ) {
		return CurrentMonster.NuclearUpgradeCost( index );
	}
}
