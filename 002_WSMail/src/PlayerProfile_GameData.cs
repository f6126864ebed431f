/*
 * Holds three tables for a match, each keyed by tile type: base value, power node length and drop
 * rate. ResetAll rebuilds all three from the Inspector fields of the PlayerProfile singleton, so
 * Inst must already be set; Awake sets it before the first ResetAll. UpdateGameData then either
 * replaces some base values and drop rates with GameSystem values or keeps the Inspector ones.
 * After that it adds the current monster's damage, healing, nuclear and power node modifiers on
 * top.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class PlayerProfile : MonoBehaviour
{
	[Serializable]
	public class GameData
	{
		public Dictionary<Defines.TileTypes, float> TileValueBase = new Dictionary<Defines.TileTypes, float>();
		public Dictionary<Defines.TileTypes, int> MatchPowerNodeLength = new Dictionary<Defines.TileTypes, int>();
		public Dictionary<Defines.TileTypes, int> TileDropRate = new Dictionary<Defines.TileTypes, int>();
		/// <summary>
		/// Seconds needed to regain one life. The regen loop, the countdown label and the lives
		/// notification all multiply or divide by it.
		/// </summary>
		public const int healthRegenInSeconds		= 1800;
		public const int expFirstWinToday			= 0;

		public GameData() {
		}

		/// <summary>
		/// Clears the tables first so that the Add calls below cannot hit a duplicate key when this
		/// runs again.
		/// </summary>
		public void ResetAll( ) {
			TileValueBase.Clear();
			MatchPowerNodeLength.Clear();
			TileDropRate.Clear();
			// Seeds every enum value from AttackOne to Nuclear inclusive with 10, 8 and 1, so
			// later indexing of any type in that range cannot throw. Any type in that range not
			// named below keeps these placeholders.
			for( int i = (int)Defines.TileTypes.AttackOne; i <= (int)Defines.TileTypes.Nuclear; i++ ) {
				TileValueBase.Add	( (Defines.TileTypes)i, 10.0f );
				MatchPowerNodeLength.Add ( (Defines.TileTypes)i, 8 );
				TileDropRate.Add	( (Defines.TileTypes)i, 1 );
			}
			// The seven named tile types then take their Inspector values, with the ints converted
			// to float for the value table.
			TileValueBase[Defines.TileTypes.AttackOne	] = PlayerProfile.Inst.AttackOneValue;
			TileValueBase[Defines.TileTypes.AttackTwo	] = PlayerProfile.Inst.AttackTwoValue;
			TileValueBase[Defines.TileTypes.AttackThree] = PlayerProfile.Inst.AttackThreeValue;
			TileValueBase[Defines.TileTypes.AttackFour] = PlayerProfile.Inst.AttackFourValue;
			TileValueBase[Defines.TileTypes.AttackFive] = PlayerProfile.Inst.AttackFiveValue;
			TileValueBase[Defines.TileTypes.Defense		] = PlayerProfile.Inst.HealthValue;
			TileValueBase[Defines.TileTypes.Nuclear		] = PlayerProfile.Inst.NuclearValue;

			TileDropRate[Defines.TileTypes.AttackOne	] = PlayerProfile.Inst.AttackOneDrops;
			TileDropRate[Defines.TileTypes.AttackTwo	] = PlayerProfile.Inst.AttackTwoDrops;
			TileDropRate[Defines.TileTypes.AttackThree	] = PlayerProfile.Inst.AttackThreeDrops;
			TileDropRate[Defines.TileTypes.AttackFour	] = PlayerProfile.Inst.AttackFourDrops;
			TileDropRate[Defines.TileTypes.AttackFive	] = PlayerProfile.Inst.AttackFiveDrops;
			TileDropRate[Defines.TileTypes.Defense		] = PlayerProfile.Inst.HealthDrops;
			TileDropRate[Defines.TileTypes.Nuclear		] = PlayerProfile.Inst.NuclearDrops;

			MatchPowerNodeLength[Defines.TileTypes.AttackOne	] = PlayerProfile.Inst.AttackOnePowerNode;
			MatchPowerNodeLength[Defines.TileTypes.AttackTwo	] = PlayerProfile.Inst.AttackTwoPowerNode;
			MatchPowerNodeLength[Defines.TileTypes.AttackThree	] = PlayerProfile.Inst.AttackThreePowerNode;
			MatchPowerNodeLength[Defines.TileTypes.AttackFour	] = PlayerProfile.Inst.AttackFourPowerNode;
			MatchPowerNodeLength[Defines.TileTypes.AttackFive	] = PlayerProfile.Inst.AttackFivePowerNode;
			MatchPowerNodeLength[Defines.TileTypes.Defense		] = PlayerProfile.Inst.HealthPowerNode;
			MatchPowerNodeLength[Defines.TileTypes.Nuclear		] = PlayerProfile.Inst.NuclearPowerNode;
			
		}
	}
}
