/*
 * Serializable spawn record: vignette prefab, attack pattern, boss-escape flag, enemy prefab
 * names, spawn chance defaulting to 1.
 */
using UnityEngine;

[System.Serializable]
public class EnemySpawnInfo {
	public string	VignettePrefab;
	public int		AttackPattern;
	public bool		BossEscape;
	public string[]	EnemyPrefabs = new string[EnemyGroup.NUM_ENEMIES_PER_GROUP];
	public int SpawnChance = 1;
}
