/*
 * Holds the serialized hit thresholds and the matching score multipliers that GetEnemyScoreMult
 * pairs by index.
 */
using UnityEngine;

public partial class PlayerProfile : MonoBehaviour {
	[SerializeField]
	private float[] EnemyHitScoreMult;
	[SerializeField]
	private int[] EnemyScoreHitLimit;
}
