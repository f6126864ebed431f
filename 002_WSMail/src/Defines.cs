using UnityEngine;

/// <summary>
/// The game's shared enums and small types. Values that the code casts, counts or uses as table
/// indices are fixed: tile types 1-7 are the seven match colours in MatchItem.matchSprites order
/// (the TileColor aliases follow their colour so ToString gives the colour's name), inventory items
/// 1-10 fill PlayerData's ids with Count 11, and AttackTypes has one name per colour plus None.
/// </summary>
public class Defines
{
	// Aspect ratio of the 3:2 reference screen, in UI units.
	public static readonly Vector2 AR32 = new Vector2(640, 960);

	public enum TileTypes
	{
		Empty,
		AttackOne, TileColor1 = AttackOne,
		AttackTwo,
		AttackThree,
		AttackFour,
		AttackFive,
		Defense,
		Nuclear, TileColor7 = Nuclear,
		WildTile,
		Rubble,
		Explosive,
		Spiky,
		Reinforced,
		Fire,
		FireSpread,
		FreeMove,
		ActivatePower
	}

	public enum AdvancedTileTypes { None, Rubble, Explosive, Spiky, Reinforced, Fire, FireSpread, Wild, ScoreBoost, BonusTime, FreeBlast }

	public enum AttackTypes { None, ForceOne, ForceTwo, ForceThree, ForceFour, ForceFive, Firebreath, PowerActivated }

	public enum InventoryItem { NoItem, ScoreBoost, BlastTiles, WildCard, ExtraMatches, ExtraTime, ClearRubble, LifeSteal, FreeBlast, FullAtomic, StunRoar, Count }

	public enum LevelType { Normal, Timed, MoveLimit, Objective, Boss, Endless }

	public enum LevelResultEnum { Incomplete, Win, Forfeit, NoHealth, NoMoves, NoTime, BoardStuck }

	public enum ScoreType { Points, Waves }

	// None (the default) means "not set" to LevelNode.
	public enum CityNodeType { None, Unaccessible, CurrentLevel, Beaten }

	// Eight values; ContinueScreen matches config keys against values 0 to 7.
	public enum ContinueBonuses { None, Health, AtomicPower, MoreMoves, MoreTime, FreeBlast, FullAtomic, Stun }

	// PcControl indexes its nuclear animations by this value.
	public enum VignetteTypes { None, Low, Mid, High, Building, Boss }

	public enum DamageStates { Pristine, LightDamage, HeavyDamage, Destroyed, WalkedThrough }

	public enum Cities { Tokyo, TokyoWater, SanFrancisco, SanFranciscoWater }

	// NPCHud holds one rank icon per value.
	public enum NPCRank { Grunt, Elite, Boss }

	public enum EnemyTypes { }

	// LevelNode holds one challenge colour per value.
	public enum ChallengeType { Score, Waves }

	public class UIAnchor { }

	[System.Serializable]
	public class AnimationInfo
	{
		public string Name = string.Empty;
		public float BlendTime;
		public float WaitTimeReduction;
	}
}
