/*
 * Keeps running counts of tiles matched, blast tiles used and enemies destroyed; LoadFromJson
 * restores the three counts from saved JSON and leaves them untouched when given null.
 */
using System.Collections.Generic;
[System.Serializable]
public class AchievementData {
	public int NumTilesMatched;
	public int NumBlastTilesUsed;
	public int NumEnemiesDestroyed;
	[LitJson.Exclude]
	public Dictionary<string, float> AchievementProgress = new Dictionary<string, float>();
	public AchievementData() {}
	public void LoadFromJson(int version, LitJson.JsonData data) {
		if (data != null) {
			NumTilesMatched = data.GetInt("NumTilesMatched");
			NumBlastTilesUsed = data.GetInt("NumBlastTilesUsed");
			NumEnemiesDestroyed = data.GetInt("NumEnemiesDestroyed");
		}
	}
}
