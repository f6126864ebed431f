/*
 * Keeps the saved per-level best scores and the unlocked gates, and forwards each change to WSApp
 * for the score service. Level names are first mapped through ChallengeMgr's leaderboard name, so
 * both a level and its challenge form share one key. It also wraps the current monster's level-up
 * thresholds, perk rewards, upgrade lookups and the first-time-use keys.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class PlayerProfile : MonoBehaviour {
	/// <summary>
	/// Returns -1 for a level with no stored score, which tells callers it has never been recorded.
	/// A stored 0 is returned as 0.
	/// </summary>
	public int GetLevelScore( string levelName ) {
		levelName = ChallengeMgr.Inst.GetLeaderboardName( levelName );
		if ( MyData.Scores.LevelScores.ContainsKey( levelName ) ) {
			return MyData.Scores.LevelScores[levelName];
		}
		return -1;
	}
	
	/// <summary>
	/// AddNewLevel guarantees the key exists with 0, so the comparison below never throws. A score
	/// is only stored when it beats the saved one.
	/// </summary>
	public void SetLevelMaxScore( string levelName, int newScore ) {
		levelName = ChallengeMgr.Inst.GetLeaderboardName( levelName );
		AddNewLevel( levelName );
		if ( MyData.Scores.LevelScores[levelName] < newScore ) {
			// A stored score of 0 or less means the level was never beaten, so this first win is
			// reported as a newly completed stage.
			if ( MyData.Scores.LevelScores[levelName] <= 0 ) {
				WSApp.Inst.RegisterNewStageCompleted( levelName );
			}
			MyData.Scores.LevelScores[levelName] = newScore;
			WSApp.Inst.UpdateScore( levelName, newScore, false );
			WSApp.Inst.RegisterTotalStars( PlayerProfile.Inst.CurrentExperience );
			// Achievement progress is the monster level divided by a target level. At level 10
			// this gives 0.5, 1.0, 2.0 and 5.0 for the four achievements.
			AchievementMgr.Inst.SetAchievementProgress( "PeakCondition",	( (float)CurrentMonsterLevel / 20.0f ) );
			AchievementMgr.Inst.SetAchievementProgress( "AlmostThere",		( (float)CurrentMonsterLevel / 10.0f ) );
			AchievementMgr.Inst.SetAchievementProgress( "GrowingUp",		( (float)CurrentMonsterLevel /  5.0f ) );
			AchievementMgr.Inst.SetAchievementProgress( "LevelUp",			( (float)CurrentMonsterLevel /  2.0f ) );
		}
	}

	public void AddNewLevel( string levelName ) {
		if ( !MyData.Scores.LevelScores.ContainsKey( levelName ) ) {
			MyData.Scores.LevelScores.Add( levelName, 0 );
		}
	}

	public bool IsGateUnlocked( string gateName ) {
		return MyData.Scores.UnlockedGates.Contains( gateName );
	}

	/// <summary>
	/// Duplicates are ignored, so the gate count sent to WSApp is the number of distinct unlocked
	/// gates.
	/// </summary>
	public void SetGateUnlocked( string gateName ) {
		if ( !MyData.Scores.UnlockedGates.Contains( gateName ) ) {
			MyData.Scores.UnlockedGates.Add( gateName );
			WSApp.Inst.UpdateScore( "GATES", MyData.Scores.UnlockedGates.Count, false );
		}
	}

	public void RemoveGate( string gateName ) {
		if ( MyData.Scores.UnlockedGates.Contains( gateName ) ) {
			MyData.Scores.UnlockedGates.Remove( gateName );
			WSApp.Inst.UpdateScore( "GATES", MyData.Scores.UnlockedGates.Count, true );
		}
	}

	/// <summary>
	/// Uses the raw level name without the leaderboard mapping. Assigning through the indexer adds
	/// the key if it was missing.
	/// </summary>
	public void RemoveLevelScore( string levelName ) {
		MyData.Scores.LevelScores[levelName] = 0;
		WSApp.Inst.UpdateScore( levelName, 0, true );
	}

	/// <summary>
	/// With no argument this targets the next monster level. An explicit 1 returns 0, since the
	/// first level needs no stars.
	/// </summary>
	public int GetExperienceToLevel( int nextLevel = -1 ) {
		if ( nextLevel < 0 ) { 
			nextLevel = CurrentMonsterLevel + 1;
		}
		else if ( nextLevel == 1 ) {
			return 0;
		}
		return CurrentMonster.GetStarThreshold( nextLevel );
	}
	
	/// <summary>
	/// Zero or negative means the next level after the current one.
	/// </summary>
	public int GetPerkReward( int level = -1 ) {
		if ( level <= 0 ) {
			level = CurrentMonsterLevel + 1;
		}
		return CurrentMonster.GetPerkReward( level );
	}

	/// <summary>
	/// Returns null at or past the monster's maximum attack level; otherwise the index is used as
	/// given.
	/// </summary>
	public MonsterData.AttackUpgrade GetAttackUpgrade( int index ) {
		if ( index >= MyData.Player.currentMonster.MaxAttackLevels ) {
			return null;
		}
		return MonsterAttackUpgrades[index];
	}
	
	public MonsterData.DefenseUpgrade GetDefenseUpgrade( int index ) {
		if ( index >= MyData.Player.currentMonster.MaxDefenseLevels ) {
			return null;
		}
		return MonsterDefenseUpgrades[index];
	}

	public MonsterData.NuclearUpgrade GetNuclearUpgrade( int index ) {
		if ( index >= MyData.Player.currentMonster.MaxNuclearLevels ) {
			return null;
		}
		return MonsterNuclearUpgrades[index];
	}

	public void UpgradeMonsterAttack( int level ) {
		CurrentMonster.UpgradeMonsterAttack( level );
	}
	
	public void UpgradeMonsterDefense( int level ) {
		CurrentMonster.UpgradeMonsterDefense( level );
	}

	public void UpgradeMonsterNuclear( int level ) {
		CurrentMonster.UpgradeMonsterNuclear( level );
	}

	public void ResetMonsterUpgrades() {
		CurrentMonster.ResetUpgrades();
	}

	public void AddFTUKey( string key ) {
		if ( !MyData.Player.FTUKeys.Contains(key) ) {
			MyData.Player.FTUKeys.Add(key);
		}
	}

	public bool PlayerHasFTUKey( string key ) {
		return MyData.Player.FTUKeys.Contains(key);
	}

	/// <summary>
	/// Goes negative once the player's stars exceed the requirement. For example, 30 required with
	/// 42 earned gives -12.
	/// </summary>
	public int GetRemainingStars( int starReq ) {
		return starReq - CurrentExperience;
	}
}
