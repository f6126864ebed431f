/*
 * Holds the Inspector tuning for tiles. Private serialized score fields are read by GetTileScore,
 * GetBlastComboScore and the bonus score getters. Public drop rates, base values and power node
 * lengths are copied into GameData by ResetAll. The AttackFour and AttackFive drop fields are
 * declared with the inventory fields.
 */
using UnityEngine;

public partial class PlayerProfile : MonoBehaviour 
{
    // Save Data Amounts
    [SerializeField]
    private int AttackOneScore;
    [SerializeField]
    private int AttackTwoScore;
    [SerializeField]
    private int AttackThreeScore;
    [SerializeField]
    private int HealthScore;
    [SerializeField]
    private int NuclearScore;
    [SerializeField]
    private int RubbleScore;
    [SerializeField]
    private int ReinforcedScore;
    [SerializeField]
    private int ExplosiveScore;
    [SerializeField]
    private int SpikyScore;
    [SerializeField]
    private int FireScore;
    [SerializeField]
    private int BurningScore;
    [SerializeField]
    private int AtomicBreathScore;
    [SerializeField]
    private int TimeScore;
    [SerializeField]
    private int MoveScore;
    [SerializeField]
    private int ObjectiveScore;
    [SerializeField]
    private int HealthRemainingScore;
    [SerializeField]
    private int NukeRemainingScore;
    [SerializeField]
    private int BlastComboOneScore;
    [SerializeField]
    private int BlastComboTwoScore;
    [SerializeField]
    private int BlastComboThreeScore;
    [SerializeField]
    private int BlastComboFourScore;

    /// <summary>
    /// Drop weights that ResetAll copies into TileDropRate unless GameSystem values replace them.
    /// GetTileDropRate then adds the monster's drop modifier.
    /// </summary>
    public int AttackOneDrops		    = 45;
	public int AttackTwoDrops		    = 15;
	public int AttackThreeDrops		    = 5;
	public int HealthDrops			    = 15;
	public int NuclearDrops			    = 20;

	/// <summary>
	/// Base tile values before monster modifiers. GetTileValue scales the attack types by the
	/// enrage, frenzy and damage multipliers.
	/// </summary>
	public int AttackOneValue		    = 10;
	public int AttackTwoValue		    = 20;
	public int AttackThreeValue		    = 30;
	public int AttackFourValue		    = 75;
	public int AttackFiveValue		    = 100;
	public int HealthValue			    = 5;
	public int NuclearValue			    = 3;

	/// <summary>
	/// Tiles matched per power node. GetPowerNodeLength reads only the AttackOne entry, so with 100
	/// and no modifier, a length of 250 yields 2 nodes.
	/// </summary>
	public int AttackOnePowerNode	    = 100;
	public int AttackTwoPowerNode	    = 100;
	public int AttackThreePowerNode	    = 100;
	public int AttackFourPowerNode	    = 100;
	public int AttackFivePowerNode	    = 100;
	public int NuclearPowerNode		    = 8;
	public int HealthPowerNode		    = 8;
}
