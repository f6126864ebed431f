/*
 * Holds the player's saved state and settings together with the current monster. The constructor
 * runs ResetAll, which creates the monster with default stats and an inventory holding every item
 * at zero. LoadFromJson then overwrites these from a saved JSON object and passes the monster's
 * node on to MonsterData.LoadFromJson.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PlayerData {
    // Player State
	public bool payingUser = false;
	
    public int currentHealth = 5;
    public MonsterData currentMonster;

	public int highAttackLevel = 0;
	public int lowAttackLevel = 0;
	public int midAttackLevel = 0;
	public int shieldMatchLevel = 0;
	public int nuclearMatchLevel = 0;
	
    public Dictionary<string, int> inventory = new Dictionary<string, int>();
	public Dictionary<string, string> activeTimedBoosts = new Dictionary<string, string>();

    public List<string> FTUKeys = new List<string>();

    // Settings
    public bool notifications = true;
    public double musicVolume = 0.5;
    public double sfxVolume = 0.5;

    public string prevDate = string.Empty;

	public PlayerData() {
		ResetAll();
	}

    /// <summary>
    /// A null node returns at once and keeps the defaults. currentMonster must exist here, which
    /// the constructor's ResetAll ensures.
    /// </summary>
    public void LoadFromJson(int version, LitJson.JsonData data) {
        if (data == null) return;

		payingUser = data.GetBool("payingUser");
        currentHealth = data.GetInt("currentHealth");

        // Unlike the other reads, these three pass the current value as a second argument.
        notifications = data.GetBool("notifications", notifications);
        musicVolume = data.GetDouble("musicVolume", musicVolume);
        sfxVolume = data.GetDouble("sfxVolume", sfxVolume);
        prevDate = data.GetString("prevDate");

		highAttackLevel = data.GetInt("highAttackLevel");
		lowAttackLevel = data.GetInt("lowAttackLevel");
		midAttackLevel = data.GetInt("midAttackLevel");
		shieldMatchLevel = data.GetInt("shieldMatchLevel");
		nuclearMatchLevel = data.GetInt("nuclearMatchLevel");
		
		currentMonster.LoadFromJson(version, data.GetData("currentMonster"));

        // Inventory is rebuilt with every known item at 0 first. Items absent from the save then
        // read as 0, and saved keys, including ones not in the enum, overwrite or add entries.
        ResetInventory();

		LitJson.JsonData jsonInventory = data.GetData("inventory");
		foreach (string itemKey in jsonInventory.Keys) {
			inventory[itemKey] = jsonInventory.GetInt(itemKey);
		}

		// Boosts and FTUKeys are replaced with the saved contents, not merged into the current
		// ones.
		activeTimedBoosts = new Dictionary<string, string>();

		LitJson.JsonData jsonBoosts = data.GetData("activeTimedBoosts");
		foreach (string boost in jsonBoosts.Keys) {
			activeTimedBoosts.Add(boost, jsonBoosts.GetString(boost));
		}

		FTUKeys = new List<string>();
		LitJson.JsonData jsonFTUKeys = data.GetList("FTUKeys");
		for (int i = 0; i < jsonFTUKeys.Count; i++) {
			// Null list entries are skipped; the rest are stored through ToString.
			if (jsonFTUKeys[i] != null) {
				FTUKeys.Add(jsonFTUKeys[i].ToString());
			}
		}
	}

    public void ResetAll() {
        currentHealth = 5;
        currentMonster = new MonsterData();
        currentMonster.ResetAll();

        ResetInventory();
		activeTimedBoosts = new Dictionary<string, string>();
        FTUKeys = new List<string>();

        notifications = true;
        musicVolume = 0.5;
        sfxVolume = 0.5;

        prevDate = string.Empty;

		highAttackLevel = 0;
		lowAttackLevel = 0;
		midAttackLevel = 0;
		shieldMatchLevel = 0;
		nuclearMatchLevel = 0;
    }

    /// <summary>
    /// Item values 1 up to Count - 1 each get a 0 entry; value 0 and Count itself are left out.
    /// </summary>
    public void ResetInventory() {
		inventory = new Dictionary<string, int>();
		for (int i = 1; i < (int)Defines.InventoryItem.Count; i++) {
			inventory.Add(((Defines.InventoryItem)i).ToString(), 0);
		}
    }
}
