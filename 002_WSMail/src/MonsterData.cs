/*
 * Holds one monster's base stats, its upgrade tables and the combat values derived from them.
 * ResetAll restores defaults, sizes the three upgrade arrays to nine and fills them with the
 * Godzilla tables. UpdateAllStats rebuilds every derived value in two stages: it resets the value,
 * then adds the effect of each purchased attack, defense and nuclear step in index order, up to
 * that track's current level. The Upgrade methods clamp a level and then rebuild, and the Get
 * methods read the derived values during play, several of them rolling Random.value. Level and
 * PerkPoints come from star totals over the saved level scores.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
[LitJson.Exclude]
public class MonsterData {
	public string MonsterName = "godzilla";
	public int BaseHealth = 100;
	public int BaseBreathDamage = 0;
	public int BaseBreathSplashMultiplier = 0;
	public int BaseBreathCritChance = 0;
	public double CriticalBreathMultiplier = 1;
	public float AllDamageIncreaseMultiplier;
	public double CascadeDamageFactor = 0;
	public double DefenseMultiplier;
	public int HealingBonus = 0;
	public int NuclearMultiplier = 0;
	public int NuclearBonus = 0;
	public int BonusBreathDamage = 0;
	public int BonusBreathScalingDamage = 0;
	public int BreathSplashMultiplier = 0;
	public int BreathCriticalChance = 0;
	public double CriticalStrikeChance = 0;
	/// <summary>
	/// Held in percent: 100 means a multiplier of 1.0.
	/// </summary>
	public int FrenzyDamageMultiplier = 100;
	public bool FrenzyActivated = false;

	public int OverHealToNuclear = 0;
	public double StunChance = 0;
	public double NukeRefundChance = 0;
	public int NukeRefundValue = 0;

	public int NukeBlockerRemoval = 0;
	public int BonusNukeCharges = 0;
	public int StartingNukeCharges = 0;
	/// <summary>
	/// Fraction of max health below which GetEnrageMultiplier applies EnrageMultiplier.
	/// </summary>
	public double CriticalHealthLimit = 0;
    public double EnrageMultiplier = 1;

	public int HealthIncrease = 0;

	/// <summary>
	/// Counts stars over every level score in the player profile: 3 at or above the third-star
	/// goal, 2 at or above the second, 1 at or above the first, and 0 below. A score of 500 against
	/// goals of 200, 400 and 800 adds 2. Entries whose LevelDef fails to load add nothing, and each
	/// read loads every level definition again.
	/// </summary>
	public int Experience { 
		get {
			int experience = 0;
			Dictionary<string, int> levelScores = PlayerProfile.Inst.MyData.Scores.LevelScores;
			
			foreach (string gameLevel in levelScores.Keys) {
				LevelDef levelDef = GameMgr.Inst.LoadLevelDef(gameLevel);
				if (levelDef != null) {
					if (levelScores[gameLevel] >= levelDef.ThirdStarGoalScore) {
						experience += 3;
					}
					else if (levelScores[gameLevel] >= levelDef.SecondStarGoalScore) {
						experience += 2;
					}
					else if (levelScores[gameLevel] >= levelDef.FirstStarGoalScore) {
						experience += 1;
					}					
				}
			}
			return experience;
		}
	}

	/// <summary>
	/// Returns one plus the index of the first StarLevels threshold still above the experience, or
	/// the top level, one past the table, when none is. With the table set in ApplyGodzillaStats, 0
	/// stars gives 1, 4 gives 2, and 12 gives 3 (12 &lt; 18).
	/// </summary>
	public int Level {
		get {
			int experience = Experience;
			for (int i = 0; i < StarLevels.Length; i++) {
				if (experience < StarLevels[i]) {
					return i + 1;
				}
			}
			return StarLevels.Length + 1;
		}
	}
	
	/// <summary>
	/// Each level above the first grants one point and each purchased step spends one. At Level 4
	/// with attack 1, defense 1 and nuclear 0, this gives 4 - 2 - 1 = 1.
	/// </summary>
	public int PerkPoints {
		get {
			return (Level - (AttackLevel + DefenseLevel + NuclearLevel)) - 1;
		}
	}

	public int MaxAttackLevels;
	public int MaxDefenseLevels;
	public int MaxNuclearLevels;
	/// <summary>
	/// Keyed by tile type name. The Update methods add to entries with +=, so every key they touch
	/// must already exist; ResetAll and the Initialize methods seed the entries with 0.
	/// </summary>
	public Dictionary<string, int> TileDamageModifiers = new Dictionary<string, int>();
	public Dictionary<string, int> TileDropModifiers = new Dictionary<string, int>();
	public Dictionary<string, int> PowerNodeModifiers = new Dictionary<string, int>();
	
    /// <summary>
    /// LoadFromJson reads back only these three levels; every other value is rebuilt from the
    /// tables by ApplyGodzillaStats and UpdateAllStats.
    /// </summary>
    [LitJson.Include]
	public int AttackLevel = 0;
    [LitJson.Include]
    public int DefenseLevel = 0;
    [LitJson.Include]
	public int NuclearLevel = 0;
		
	public AttackUpgrade[] AttackUpgrades = new AttackUpgrade[0];
	public DefenseUpgrade[] DefenseUpgrades = new DefenseUpgrade[0];
	public NuclearUpgrade[] NuclearUpgrades = new NuclearUpgrade[0];
	/// <summary>
	/// Ascending star totals needed to reach each level after the first. Level, GetStarThreshold
	/// and GetPerkReward all index into it, and it stays empty until ApplyGodzillaStats fills it.
	/// </summary>
	public int[] StarLevels = new int[0];
	public List<string> NuclearUnlockedPowers = new List<string>();
	
	/// <summary>
	/// Fields shared by every purchasable step. Cost defaults to 1 and no table sets it.
	/// MinLevelReq is stored for each step, but nothing in this class checks it.
	/// DecreasePowerNodeLength is subtracted from PowerNodeModifiers: from every tile type when
	/// PowerNodeApplyToAll is set, otherwise only from the track's own types.
	/// </summary>
	[System.Serializable]
	public class Upgrade {
		public int Cost = 1;
		public int MinLevelReq = 0;

		public string Description = string.Empty;
		public string IconName = string.Empty;

		public int DecreasePowerNodeLength = 0;

		public bool PowerNodeApplyToAll = false;

		public Upgrade() {}
	}

	[System.Serializable]
	public class AttackUpgrade : Upgrade {
		public int GlobalDamageAdd = 0;
		public int CascadeSplashAdd = 0;
		public int EnrageBonusAdd = 0;
		public int CriticalStrikeChanceAdd = 0;
		public Dictionary<string, int> DamageIncreases = new Dictionary<string, int>();
		public Dictionary<string, int> DropRateModifiers = new Dictionary<string, int>();
		public int FrenzyMultiplierAdd = 0;
		
		/// <summary>
		/// Seeds both dictionaries with a 0 entry for each tile type value from 1 up to the number
		/// of AttackTypes names. The per-step loops in UpdateAttackStats then add every entry into
		/// TileDamageModifiers and TileDropModifiers.
		/// </summary>
		public AttackUpgrade() {
			// Initialize our dictionaries!
			for (int i = 1; i < Defines.AttackTypes.GetNames(typeof(Defines.AttackTypes)).Length; i++) {
				DamageIncreases.Add(((Defines.TileTypes)i).ToString(), 0);
				DropRateModifiers.Add(((Defines.TileTypes)i).ToString(), 0);
			}
		}
	}

	[System.Serializable]
	public class DefenseUpgrade : Upgrade {
		public int OverHealAdd = 0;
		public int HealingAddPerTile = 0;
		public int DefenseMultiplierAdd = 0;
		public int StunChanceAdd = 0;
        public int AdditionalHealth = 0;
	}

	[System.Serializable]
	public class NuclearUpgrade : Upgrade {
		public int AddNuclearPerTile = 0;
		public int NuclearUpgradePercentage = 0;
		public int AddCriticalChance = 0;
		public int AddBreathDamage = 0;
		public int AddBreathScalingDamage = 0;
		public int AddBreathSplashPercent = 0;
		public int AddNukeRefundChance = 0;
		public int AddNukeRefundValue = 0;
		public int AddBlockerRemoval = 0;
		public int AddNukeCharge = 0;
		public int AddStartingNukeCharge = 0;
	}

	public MonsterData() {
	}

	/// <summary>
	/// Restores only the three upgrade levels and leaves derived stats as they were; a null node
	/// keeps the current levels. UpdateAllStats must run afterwards before the loaded levels affect
	/// any stat.
	/// </summary>
	public void LoadFromJson(int version, LitJson.JsonData data) {
		if (data != null) {
			AttackLevel = data.GetInt("AttackLevel");
			DefenseLevel = data.GetInt("DefenseLevel");
			NuclearLevel = data.GetInt("NuclearLevel");
		}
	}

    /// <summary>
    /// Returns every stat to its starting value, then rebuilds the tables. The three Max values
    /// must be set before the arrays are allocated from them, and the arrays must exist before
    /// ApplyGodzillaStats writes indexes 0 to 8.
    /// </summary>
    public void ResetAll() {
        MonsterName = string.Empty;
		BaseHealth = 100;
		BaseBreathDamage = 0;
		BaseBreathSplashMultiplier = 0;
		BaseBreathCritChance = 0;
		CriticalBreathMultiplier = 1;
		AllDamageIncreaseMultiplier = 1;
		CascadeDamageFactor = 0;
		DefenseMultiplier = 1;
		HealingBonus = 0;
		NuclearMultiplier = 0;
		BonusBreathDamage = 0;
		BonusBreathScalingDamage = 0;
		BreathSplashMultiplier = 0;
		BreathCriticalChance = 0;
		CriticalStrikeChance = 0;
		FrenzyDamageMultiplier = 100;
		FrenzyActivated = false;
		OverHealToNuclear = 0;
		StunChance = 0;
		NukeRefundChance = 0;
		NukeRefundValue = 0;
	
		NukeBlockerRemoval = 0;
		BonusNukeCharges = 0;
		StartingNukeCharges = 0;
		CriticalHealthLimit = 0;
        EnrageMultiplier = 1;
		MaxAttackLevels = 9;
		MaxDefenseLevels = 9;
		MaxNuclearLevels = 9;
        AttackLevel = 0;
        DefenseLevel = 0;
        NuclearLevel = 0;

        TileDropModifiers.Clear();
        TileDamageModifiers.Clear();
        // Tile type values 1 to 7 each get a 0 entry, which the += lookups in the Update methods
        // rely on.
        for (int i = 1; i < 8; i++) {
            TileDropModifiers.Add(((Defines.TileTypes)i).ToString(), 0);
            TileDamageModifiers.Add(((Defines.TileTypes)i).ToString(), 0);
        }

		PowerNodeModifiers.Clear();
		for (int i = 1; i < 8; i++) {
			PowerNodeModifiers.Add(((Defines.TileTypes)i).ToString(), 0);
		}

		AttackUpgrades = new AttackUpgrade[MaxAttackLevels];
		DefenseUpgrades = new DefenseUpgrade[MaxDefenseLevels];
		NuclearUpgrades = new NuclearUpgrade[MaxNuclearLevels];

		StarLevels = new int[] {};

		// MonsterName, cleared above, is set again inside this call.
		ApplyGodzillaStats();
	}

	/// <summary>
	/// Puts the attack-track results back to their starting values so UpdateAttackStats can add on
	/// top; without this reset, each UpdateAllStats would stack the same steps again. Missing keys
	/// are added rather than assumed, so the += lookups that follow find every key.
	/// </summary>
	private void InitializeAttackStats() {
		CascadeDamageFactor = 0.05;
		EnrageMultiplier = 1;
		CriticalStrikeChance = 0;
		FrenzyDamageMultiplier = 100;
		
		for (int i = 1; i < Defines.AttackTypes.GetNames(typeof(Defines.AttackTypes)).Length; i++) {
			if (TileDropModifiers.ContainsKey(((Defines.TileTypes)i).ToString())) {
				TileDropModifiers[(((Defines.TileTypes)i).ToString())] = 0;
			}
			else {
				TileDropModifiers.Add(((Defines.TileTypes)i).ToString(), 0);	
			}
			
			if (TileDamageModifiers.ContainsKey(((Defines.TileTypes)i).ToString())) {
				TileDamageModifiers[(((Defines.TileTypes)i).ToString())] = 0;
			}
			else {
				TileDamageModifiers.Add(((Defines.TileTypes)i).ToString(), 0);	
			}
			
			if (PowerNodeModifiers.ContainsKey(((Defines.TileTypes)i).ToString())) {
				PowerNodeModifiers[(((Defines.TileTypes)i).ToString())] = 0;
			}
			else {
				PowerNodeModifiers.Add(((Defines.TileTypes)i).ToString(), 0);	
			}
			
		}	
	}
	
	/// <summary>
	/// Zeroes only the Defense entries and the defense values. DefenseMultiplier restarts at 1
	/// because defense steps and defense boosts subtract from it.
	/// </summary>
	private void InitializeDefenseStats() {
		
		if (TileDropModifiers.ContainsKey(Defines.TileTypes.Defense.ToString())) {
			TileDropModifiers[Defines.TileTypes.Defense.ToString()] = 0;
		}
		else {
			TileDropModifiers.Add(Defines.TileTypes.Defense.ToString(), 0);	
		}
		
		if (PowerNodeModifiers.ContainsKey(Defines.TileTypes.Defense.ToString())) {
			PowerNodeModifiers[Defines.TileTypes.Defense.ToString()] = 0;
		}
		else {
			PowerNodeModifiers.Add(Defines.TileTypes.Defense.ToString(), 0);	
		}	
		HealingBonus = 0;
		HealthIncrease = 0;
		DefenseMultiplier = 1;
		OverHealToNuclear = 0;
		StunChance = 0;
		
	}
	
	/// <summary>
	/// Same reset for the nuclear track, including the list of unlocked powers.
	/// </summary>
	private void InitializeNuclearStats() {
		if (TileDropModifiers.ContainsKey(Defines.TileTypes.Nuclear.ToString())) {
			TileDropModifiers[Defines.TileTypes.Nuclear.ToString()] = 0;
		}
		else {
			TileDropModifiers.Add(Defines.TileTypes.Nuclear.ToString(), 0);	
		}
		
		if (PowerNodeModifiers.ContainsKey(Defines.TileTypes.Nuclear.ToString())) {
			PowerNodeModifiers[Defines.TileTypes.Nuclear.ToString()] = 0;
		}
		else {
			PowerNodeModifiers.Add(Defines.TileTypes.Nuclear.ToString(), 0);	
		}	
		NuclearUnlockedPowers.Clear();
		NuclearMultiplier = 0;
		NuclearBonus = 0;
		BonusBreathDamage = 0;
		BonusBreathScalingDamage = 0;
		// Splash and breath critical chance restart from their base values rather than 0, so
		// nuclear steps add on top of the monster's base.
		BreathSplashMultiplier = BaseBreathSplashMultiplier;
		BreathCriticalChance = BaseBreathCritChance;
		NukeRefundChance = 0;
		NukeRefundValue = 0;
		NukeBlockerRemoval = 0;
		BonusNukeCharges = 0;
		StartingNukeCharges = 0;
	}

	/// <summary>
	/// Fills the monster's base stats, star thresholds and nine steps per track. Each upgrade array
	/// must already hold at least nine slots. Steps are applied in index order, so
	/// AttackUpgrades[2] counts only once AttackLevel reaches 3.
	/// </summary>
	private void ApplyGodzillaStats() {
		MonsterName = "godzilla";
		BaseHealth = 100;
		BaseBreathDamage = 300;
		BaseBreathSplashMultiplier = 0; 
		BaseBreathCritChance = 0;
		CriticalBreathMultiplier = 1.5;
        FrenzyDamageMultiplier = 100;
        CascadeDamageFactor = 0.05;
        CriticalHealthLimit = 0.3;
        EnrageMultiplier = 1;
		CriticalStrikeChance = 0;
		OverHealToNuclear = 0;
		StunChance = 0;
		NukeBlockerRemoval = 0;
		// 28 thresholds, so Level runs from 1 to 29. For example, 50 stars is not below 4, 10, 18,
		// 27, 36 or 48 but is below 60, giving Level 7.
		StarLevels = new int[] { 4,10,18,27,36,48,60,75,90,105,120,135,150,165,180,195,210,225,240,255,270,285,300,315,330,345,360,375 };

		AttackUpgrade aUpgrade = new AttackUpgrade();
		aUpgrade.GlobalDamageAdd = 2;
		aUpgrade.IconName = "ATTACK";
		aUpgrade.Description = "upgrades_increasedamage";
		aUpgrade.MinLevelReq = 1;

		AttackUpgrades[0] = aUpgrade;

        aUpgrade = new AttackUpgrade();
        aUpgrade.CascadeSplashAdd = 10;
        aUpgrade.IconName = "icon_slashdamage";
        aUpgrade.Description = "upgrades_increaseslash";
        aUpgrade.MinLevelReq = 3;

        AttackUpgrades[1] = aUpgrade;

        aUpgrade = new AttackUpgrade();
		aUpgrade.EnrageBonusAdd = 10;
		aUpgrade.IconName = "icon_enrage";
		aUpgrade.Description = "upgrades_unlockenrage";
		aUpgrade.MinLevelReq = 4;
		
		AttackUpgrades[2] = aUpgrade;

		aUpgrade = new AttackUpgrade();
		aUpgrade.CascadeSplashAdd = 20;
		aUpgrade.IconName = "icon_slashdamage";
		aUpgrade.Description = "upgrades_increaseslash";
		aUpgrade.MinLevelReq = 5;
		
		AttackUpgrades[3] = aUpgrade;

		aUpgrade = new AttackUpgrade();
		aUpgrade.EnrageBonusAdd = 10;
		aUpgrade.IconName = "icon_enrage";
		aUpgrade.Description = "upgrades_increaseenrage";
		aUpgrade.MinLevelReq = 6;
		
		AttackUpgrades[4] = aUpgrade;

		aUpgrade = new AttackUpgrade();
		aUpgrade.CriticalStrikeChanceAdd = 5;
		aUpgrade.IconName = "icon_critical";
		aUpgrade.Description = "upgrades_unlockcritical";
		aUpgrade.MinLevelReq = 10;
		
		AttackUpgrades[5] = aUpgrade;

		aUpgrade = new AttackUpgrade();
		aUpgrade.GlobalDamageAdd= 4;
		aUpgrade.IconName = "ATTACK";
		aUpgrade.Description = "upgrades_increasedamage";
		aUpgrade.MinLevelReq = 11;
		
		AttackUpgrades[6] = aUpgrade;

		aUpgrade = new AttackUpgrade();
		aUpgrade.CriticalStrikeChanceAdd = 5;
		aUpgrade.IconName = "icon_critical";
		aUpgrade.Description = "upgrades_increasecritical";
		aUpgrade.MinLevelReq = 12;
		
		AttackUpgrades[7] = aUpgrade;

		aUpgrade = new AttackUpgrade();
		aUpgrade.FrenzyMultiplierAdd = 20;
		aUpgrade.IconName = "icon_frenzy";
		aUpgrade.Description = "upgrades_unlockfrenzy";
		aUpgrade.MinLevelReq = 16;
		
		AttackUpgrades[8] = aUpgrade;

		// Defense
		DefenseUpgrade dUpgrade = new DefenseUpgrade();
        dUpgrade.HealingAddPerTile = 1;
        dUpgrade.IconName = "health_hex";
        dUpgrade.Description = "upgrades_increasehealing";
		dUpgrade.MinLevelReq = 2;
		DefenseUpgrades[0] = dUpgrade;

		dUpgrade = new DefenseUpgrade();
        dUpgrade.AdditionalHealth = 30;
        dUpgrade.IconName = "icon_lifesteal";
        dUpgrade.Description = "upgrades_increasemaxhp";
        dUpgrade.MinLevelReq = 3;
		DefenseUpgrades[1] = dUpgrade;
		
		 dUpgrade = new DefenseUpgrade();
		dUpgrade.OverHealAdd = 1;
		dUpgrade.IconName = "icon_overheal";
		dUpgrade.Description = "upgrades_unlockconvert";
		dUpgrade.MinLevelReq = 4;
		DefenseUpgrades[2] = dUpgrade;
		
		dUpgrade = new DefenseUpgrade();
		dUpgrade.HealingAddPerTile = 2;
        dUpgrade.IconName = "health_hex";
        dUpgrade.Description = "upgrades_increasehealing";
		dUpgrade.MinLevelReq = 5;
		DefenseUpgrades[3] = dUpgrade;
		
		dUpgrade = new DefenseUpgrade();
		dUpgrade.OverHealAdd = 2;
		dUpgrade.IconName = "icon_overheal";
		dUpgrade.Description = "upgrades_increaseconvert";
		dUpgrade.MinLevelReq = 6;
		DefenseUpgrades[4] = dUpgrade;

		dUpgrade = new DefenseUpgrade();
		dUpgrade.DefenseMultiplierAdd = 10;
		dUpgrade.IconName = "icon_laststand";
		dUpgrade.Description = "upgrades_unlockdefiant";
		dUpgrade.MinLevelReq = 10;
		DefenseUpgrades[5] = dUpgrade;

		dUpgrade = new DefenseUpgrade();
        dUpgrade.AdditionalHealth = 30;
        dUpgrade.IconName = "icon_lifesteal";
        dUpgrade.Description = "upgrades_increasemaxhp";
		dUpgrade.MinLevelReq = 11;
		DefenseUpgrades[6] = dUpgrade;

		dUpgrade = new DefenseUpgrade();
		dUpgrade.DefenseMultiplierAdd = 10;
		dUpgrade.IconName = "icon_laststand";
		dUpgrade.Description = "upgrades_increasedefiant";
		dUpgrade.MinLevelReq = 12;
		DefenseUpgrades[7] = dUpgrade;

		dUpgrade = new DefenseUpgrade();
		dUpgrade.StunChanceAdd = 5;
		dUpgrade.IconName = "icon_stun";
		dUpgrade.Description = "upgrades_unlockstun";
		dUpgrade.MinLevelReq = 16;
		DefenseUpgrades[8] = dUpgrade;

		// Nuclear
		NuclearUpgrade nUpgrade = new NuclearUpgrade();
		nUpgrade.AddNuclearPerTile = 1;
        nUpgrade.IconName = "atomic_hex";
        nUpgrade.Description = "upgrades_increasenuclear";
        nUpgrade.MinLevelReq = 2;
		NuclearUpgrades[0] = nUpgrade;
		
        nUpgrade = new NuclearUpgrade();
        nUpgrade.AddBreathScalingDamage = 25;
        nUpgrade.IconName = "icon_nukeboost";
        nUpgrade.Description = "upgrades_increasedamage";
        nUpgrade.MinLevelReq = 3;
        NuclearUpgrades[1] = nUpgrade;

		nUpgrade = new NuclearUpgrade();
		nUpgrade.AddNukeCharge = 1;
		nUpgrade.IconName = "icon_overcharge";
		nUpgrade.Description = "upgrades_unlockovercharge";
		nUpgrade.MinLevelReq = 4;
		NuclearUpgrades[2] = nUpgrade;
		
		nUpgrade = new NuclearUpgrade();
		nUpgrade.AddNuclearPerTile = 2;
        nUpgrade.IconName = "atomic_hex";
        nUpgrade.Description = "upgrades_increasenuclear";
        nUpgrade.MinLevelReq = 5;
		NuclearUpgrades[3] = nUpgrade;
		
		nUpgrade = new NuclearUpgrade();
		nUpgrade.AddNukeRefundChance = 5;
		nUpgrade.AddNukeRefundValue = 100;
		nUpgrade.IconName = "icon_surge";
		nUpgrade.Description = "upgrades_unlockregen";
		nUpgrade.MinLevelReq = 6;
		NuclearUpgrades[4] = nUpgrade;

		nUpgrade = new NuclearUpgrade();
		nUpgrade.AddStartingNukeCharge = 1;
		nUpgrade.IconName = "icon_atomiccharge";
		nUpgrade.Description = "upgrades_unlockatomiccharge";
		nUpgrade.MinLevelReq = 10;
		NuclearUpgrades[5] = nUpgrade;

		nUpgrade = new NuclearUpgrade();
		// The only table step that shortens power nodes: at NuclearLevel 7 or above, each of the
		// seven tile types gets -1.
		nUpgrade.DecreasePowerNodeLength = 1;
		nUpgrade.PowerNodeApplyToAll = true;
		nUpgrade.IconName = "icon_blasttile";
		nUpgrade.Description = "upgrades_reducelength";
        nUpgrade.MinLevelReq = 11;
		NuclearUpgrades[6] = nUpgrade;

		nUpgrade = new NuclearUpgrade();
        nUpgrade.AddNukeRefundChance = 10;
        nUpgrade.IconName = "icon_surge";
        nUpgrade.Description = "upgrades_increaseregen";
        nUpgrade.MinLevelReq = 12;
        NuclearUpgrades[7] = nUpgrade;

		nUpgrade = new NuclearUpgrade();
		nUpgrade.AddBlockerRemoval = 2;
		nUpgrade.IconName = "icon_pulse";
		nUpgrade.Description = "upgrades_unlockshatter";
		nUpgrade.MinLevelReq = 16;
		NuclearUpgrades[8] = nUpgrade;
	}

	/// <summary>
	/// Adds the first AttackLevel attack steps on top of the values InitializeAttackStats left.
	/// AttackLevel must not exceed the array length, or the loop reads past the end;
	/// UpgradeMonsterAttack clamps it to MaxAttackLevels.
	/// </summary>
	public void UpdateAttackStats() {
		int levelsUsed = AttackLevel;
		for (int i = 0; i < levelsUsed; i++) {
			// Adds to every tile type in the loop range. At AttackLevel 7, step 0 adds 2 and step
			// 6 adds 4, so each entry reaches 6.
			int totalGlobalIncrease = AttackUpgrades[i].GlobalDamageAdd;
			if (totalGlobalIncrease > 0) {
				for (int j = 1; j < Defines.AttackTypes.GetNames(typeof(Defines.AttackTypes)).Length; j++) {
					TileDamageModifiers[((Defines.TileTypes)j).ToString()] += totalGlobalIncrease;
				}
			}

            // Percent fields become fractions here. At AttackLevel 4, cascade is 0.05 + 0.10 +
            // 0.20 = 0.35 and enrage is 1 + 0.10 = 1.10. FrenzyDamageMultiplier stays in percent,
            // so step 8 takes it from 100 to 120.
            CascadeDamageFactor += AttackUpgrades[i].CascadeSplashAdd / 100.0;
			EnrageMultiplier += AttackUpgrades[i].EnrageBonusAdd / 100.0;
			CriticalStrikeChance += AttackUpgrades[i].CriticalStrikeChanceAdd / 100.0;
			FrenzyDamageMultiplier += AttackUpgrades[i].FrenzyMultiplierAdd;

			if (AttackUpgrades[i].DecreasePowerNodeLength > 0) { 
				if (AttackUpgrades[i].PowerNodeApplyToAll) {
					for (int j = 1; j < 8; j++) {
						PowerNodeModifiers[((Defines.TileTypes)j).ToString()] -= AttackUpgrades[i].DecreasePowerNodeLength;
					}
				}
				else {
					// Without PowerNodeApplyToAll, only tile type values 1 to 5 are shortened.
					for (int j = 1; j < 6; j++) {
						PowerNodeModifiers[((Defines.TileTypes)j).ToString()] -= AttackUpgrades[i].DecreasePowerNodeLength;
					}
				}
			}
			// Now update all specific damage increases for attacks
			foreach (string tileType in AttackUpgrades[i].DamageIncreases.Keys) {
				TileDamageModifiers[tileType] += AttackUpgrades[i].DamageIncreases[tileType];
			}

			// Drops
			foreach (string tileType in AttackUpgrades[i].DropRateModifiers.Keys) {
				TileDropModifiers[tileType] += AttackUpgrades[i].DropRateModifiers[tileType];
			}
		}
	}

	/// <summary>
	/// Adds the first DefenseLevel defense steps. DefenseMultiplier goes down, not up: at
	/// DefenseLevel 8, steps 5 and 7 take it from 1 to 0.8. At level 7, GetMaxHealth gives 100 + 30
	/// + 30 = 160.
	/// </summary>
	public void UpdateDefenseStats() {
		int levelsUsed = DefenseLevel;
		for (int i = 0; i < levelsUsed; i++) {
			DefenseMultiplier -= (DefenseUpgrades[i].DefenseMultiplierAdd / 100.0f);
			
			HealingBonus += DefenseUpgrades[i].HealingAddPerTile;
            HealthIncrease += DefenseUpgrades[i].AdditionalHealth;
			OverHealToNuclear += DefenseUpgrades[i].OverHealAdd;
			// Stored as a fraction, 0.05 once step 8 is bought, and compared with Random.value in
			// MonsterStunEnemies.
			StunChance += DefenseUpgrades[i].StunChanceAdd / 100.0f;
			if (DefenseUpgrades[i].DecreasePowerNodeLength > 0) { 
				if (DefenseUpgrades[i].PowerNodeApplyToAll) {
					for (int j = 1; j < 8; j++) {
						PowerNodeModifiers[((Defines.TileTypes)j).ToString()] -= DefenseUpgrades[i].DecreasePowerNodeLength;
					}
				}
				else {
					PowerNodeModifiers[Defines.TileTypes.Defense.ToString()] -= DefenseUpgrades[i].DecreasePowerNodeLength;
				}
			}
		}
	}
	
	/// <summary>
	/// Adds the first NuclearLevel nuclear steps. NukeRefundChance becomes a fraction: 0.05 at
	/// level 5 and 0.15 at level 8. BreathCriticalChance and BreathSplashMultiplier stay in whole
	/// percent for GetMonsterBreathCritical and GetBreathSplashDamage.
	/// </summary>
	public void UpdateNuclearStats() {
		int levelsUsed = NuclearLevel;
		for (int i = 0; i < levelsUsed; i++) {
			NuclearMultiplier += NuclearUpgrades[i].NuclearUpgradePercentage;
			NuclearBonus += NuclearUpgrades[i].AddNuclearPerTile;
			BonusBreathDamage += NuclearUpgrades[i].AddBreathDamage;
			BonusBreathScalingDamage += NuclearUpgrades[i].AddBreathScalingDamage;
			BreathSplashMultiplier += NuclearUpgrades[i].AddBreathSplashPercent;
			BreathCriticalChance += NuclearUpgrades[i].AddCriticalChance;
			NukeRefundChance += NuclearUpgrades[i].AddNukeRefundChance / 100.0f;
			NukeRefundValue += NuclearUpgrades[i].AddNukeRefundValue;
			NukeBlockerRemoval += NuclearUpgrades[i].AddBlockerRemoval;
			BonusNukeCharges += NuclearUpgrades[i].AddNukeCharge;
			StartingNukeCharges += NuclearUpgrades[i].AddStartingNukeCharge;
			if (NuclearUpgrades[i].DecreasePowerNodeLength > 0) { 
				if (NuclearUpgrades[i].PowerNodeApplyToAll) {
					for (int j = 1; j < 8; j++) {
						PowerNodeModifiers[((Defines.TileTypes)j).ToString()] -= NuclearUpgrades[i].DecreasePowerNodeLength;
					}
				}
				else {
					PowerNodeModifiers[Defines.TileTypes.Nuclear.ToString()] -= NuclearUpgrades[i].DecreasePowerNodeLength;
				}
			}
		}
		
	}
	
	/// <summary>
	/// AllDamageIncreaseMultiplier is reset here because AddTimeBoostStats adds to it, so boosts
	/// must be applied again after each rebuild.
	/// </summary>
	private void InitializeAllStats() {
		AllDamageIncreaseMultiplier = 1.0f;
		InitializeAttackStats();
		InitializeNuclearStats();
		InitializeDefenseStats();
	}
	
	/// <summary>
	/// The Initialize step clears earlier results before the three Update methods add to them, so
	/// calling this twice in a row gives the same stats.
	/// </summary>
	public void UpdateAllStats() {
		InitializeAllStats();
		UpdateAttackStats();
		UpdateDefenseStats();
		UpdateNuclearStats();
	}
	
	/// <summary>
	/// Levels above the maximum are clamped. A negative level is not clamped; it only makes the
	/// Update loop run zero times.
	/// </summary>
	public void UpgradeMonsterAttack(int level) {
		if (level > MaxAttackLevels) level = MaxAttackLevels;
		AttackLevel = level;
		UpdateAllStats();
	}
	
	public void UpgradeMonsterDefense(int level) {
		if (level > MaxDefenseLevels) level = MaxDefenseLevels;
		DefenseLevel = level;
		UpdateAllStats();
	}
	
	public void UpgradeMonsterNuclear(int level) {
		if (level > MaxNuclearLevels) level = MaxNuclearLevels;
		NuclearLevel = level;
		UpdateAllStats();
	}
	
	/// <summary>
	/// Any index at or past the maximum returns 10000 instead of reading outside the array.
	/// </summary>
	public int AttackUpgradeCost(int index) {
		if (index >= MaxAttackLevels) return 10000;
		return AttackUpgrades[index].Cost;
	}
	
	public int DefenseUpgradeCost(int index) {
		if (index >= MaxDefenseLevels) return 10000;
		return DefenseUpgrades[index].Cost;
	}
	public int NuclearUpgradeCost(int index) {
		if (index >= MaxNuclearLevels) return 10000;
		return NuclearUpgrades[index].Cost;
	
	}
	
	public float GetDefenseMultiplier() {
		return (float)DefenseMultiplier;
	}
	
	/// <summary>
	/// Returns EnrageMultiplier only while health is below CriticalHealthLimit of max health, and 1
	/// otherwise. With the Godzilla limit of 0.3, 25 of 100 health (0.25) enrages but 30 of 100
	/// does not. Returns 1 when no GameSystem instance exists.
	/// </summary>
	public float GetEnrageMultiplier() {
		float mult = 1.0f;
		if (GameSystem.Inst != null) {
			if ((float)GameSystem.Inst.pcControl.CurrentHealth / GameSystem.Inst.pcControl.MaxHealth < CriticalHealthLimit)
				mult *= (float)EnrageMultiplier;
		}
		return mult;
	}
	
	/// <summary>
	/// CriticalStrikeChance is already a fraction (0.05 at AttackLevel 6), so it is compared
	/// directly with Random.value; a hit returns a fixed 1.5.
	/// </summary>
	public float GetCriticalStrikeMultiplier() {
		if (Random.value < CriticalStrikeChance)
			return 1.5f;
		
		return 1.0f;
	}
	
	public bool MonsterStunEnemies() {
		return (Random.value < StunChance);
	}
	
	/// <summary>
	/// Scaling damage is multiplied by NuclearLevel. At NuclearLevel 2, BonusBreathScalingDamage is
	/// 25, so the result is (300 + 0 + 2 * 25) * 1 = 350.
	/// </summary>
	public float GetBreathDamage() {
		return ((float)(BaseBreathDamage + BonusBreathDamage + (NuclearLevel * BonusBreathScalingDamage )) * AllDamageIncreaseMultiplier );
	}
	
	/// <summary>
	/// BreathSplashMultiplier is a percent of breath damage. The Godzilla tables leave it at 0, so
	/// this returns 0 unless a base value or step adds some.
	/// </summary>
	public float GetBreathSplashDamage() { 
		return ((float)BreathSplashMultiplier / 100.0f) * GetBreathDamage();
	}
	
	/// <summary>
	/// BreathCriticalChance is held as a whole percent and divided by 100 before the roll; a hit
	/// returns CriticalBreathMultiplier, which is 1.5 for Godzilla.
	/// </summary>
	public float GetMonsterBreathCritical() {
		if (Random.value < ((float)BreathCriticalChance / 100.0f))
			return (float)CriticalBreathMultiplier;
		
		return 1.0f;
	}
	
	/// <summary>
	/// Converts the percent to a multiplier: 100 gives 1.0, and 120 after the frenzy step gives
	/// 1.2.
	/// </summary>
	public float GetFrenzyDamageMultiplier() {
		return ((float)FrenzyDamageMultiplier / 100.0f);
	}
	
	/// <summary>
	/// Rolls NukeRefundChance against Random.value on each call. It returns NukeRefundValue (100
	/// once step 4 is bought) on success, and 0 otherwise.
	/// </summary>
	public int GetNuclearRefund() {
		if (Random.value < NukeRefundChance)
			return NukeRefundValue;
		
		return 0;
	}
	
	public int GetMaxHealth() { 
		return BaseHealth + HealthIncrease;
	}
	
	/// <summary>
	/// Level 2 maps to StarLevels[0], so level 2 needs 4 stars and level 29 needs 375; level 1 and
	/// any level past the table return -1.
	/// </summary>
	public int GetStarThreshold(int level) {
		if (level > 1 && level <= StarLevels.Length + 1)
			return StarLevels[level - 2];
		
		return -1;
	}
	
	/// <summary>
	/// Every level from 1 up to the table length grants one point; anything outside that range
	/// returns -1.
	/// </summary>
	public int GetPerkReward(int level) {
		if (level > 0 && level <= StarLevels.Length)
			return 1; // Just one perk point.
		
		return -1;
	}
	
	/// <summary>
	/// Rebuilding from zero also drops any boost effects held in AllDamageIncreaseMultiplier and
	/// DefenseMultiplier.
	/// </summary>
	public void ResetUpgrades() {
		AttackLevel = 0;
		DefenseLevel = 0;
		NuclearLevel = 0;
		UpdateAllStats();
	}
	
	/// <summary>
	/// Adds boost percentages on top of the rebuilt stats. A Damage boost of 20 raises
	/// AllDamageIncreaseMultiplier by 0.2, and a Defense boost of 20 lowers DefenseMultiplier by
	/// 0.2. Other boost types are ignored. Because UpdateAllStats resets both values, this must run
	/// after it.
	/// </summary>
	public void AddTimeBoostStats(List<TimedBoost> boosts) {
		foreach (TimedBoost boost in boosts) {
			switch  (boost.Type) {
			case TimedBoost.BoostType.Damage:
				AllDamageIncreaseMultiplier += boost.value / 100.0f;
				break;
			case TimedBoost.BoostType.Defense:
				DefenseMultiplier -= boost.value / 100.0f;
				break;					
			}
		}
	}
}
